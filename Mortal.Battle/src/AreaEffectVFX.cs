/*
 * Sizes a particle effect to an area's radius and starts or stops it; Awake must run first, since
 * it caches the object's own particle system.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class AreaEffectVFX : MonoBehaviour
    {
        private ParticleSystem _particleSystem;

        [SerializeField]
        private ParticleSystem _trailEffect;

        private void Awake()
        {
            _particleSystem = GetComponent<ParticleSystem>();
        }

        public void Setup(float radius)
        {
            SetShapeRadius(_particleSystem, radius);
            // The trail system is optional, so it is resized only when one is assigned.
            if (_trailEffect)
            {
                SetShapeRadius(_trailEffect, radius);
            }
        }

        public void PlayEffect()
        {
            _particleSystem.Play();
        }

        public void StopEffect()
        {
            _particleSystem.Stop();
        }

        private void SetShapeRadius(ParticleSystem particleSystem, float radius)
        {
            // The shape module is a struct that writes through to its particle system, so setting
            // the radius on this local copy still takes effect.
            var shapeModule = particleSystem.shape;
            shapeModule.radius = radius;
        }
    }
}
