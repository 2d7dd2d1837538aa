using UnityEngine;

namespace Mortal.Core
{
    /// <summary>
    /// A pooled particle effect. When the particle system stops (its stop action set to Callback),
    /// the object goes back to the pool it came from.
    /// </summary>
    [RequireComponent(typeof(ParticleSystem))]
    public class CallbackParticleSystem : MonoBehaviour
    {
        private ParticleSystem _particleSystem;

        public GenericObjectPool<CallbackParticleSystem> Pool { get; set; }

        private void Awake()
        {
            _particleSystem = GetComponent<ParticleSystem>();
        }

        public void PlayParticle()
        {
            _particleSystem.Play();
        }

        private void OnParticleSystemStopped()
        {
            if (Pool != null)
            {
                Pool.ReturnToPool(this);
            }
        }
    }
}
