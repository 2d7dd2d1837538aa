/*
 * Base for spawners: subclasses start firing in Initialize, and Stop halts every coroutine running
 * on this object.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public abstract class WeaponSpawner : MonoBehaviour
    {
        [SerializeField]
        protected float _delayFireSecond;

        public virtual void Initialize() { }

        public virtual void Stop()
        {
            StopAllCoroutines();
        }
    }
}
