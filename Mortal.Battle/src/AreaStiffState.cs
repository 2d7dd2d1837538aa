/*
 * Applies a one-shot stiff effect. When started, it collects the attackable entities in the radius
 * once. Each Character not in the exclude collection gets a stiff effect lasting the duration. The
 * object then waits out that duration and destroys itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mortal.Battle
{
    public class AreaStiffState : MonoBehaviour
    {
        [SerializeField] private float _radius = 2;
        [SerializeField] private float _duration = 3;
        [SerializeField] private WeaponEffectType _weaponType;
        [SerializeField] private WeaponTarget _weaponTarget = WeaponTarget.All;
        [SerializeField] DropEffectVFX _effectVFX;
        private Coroutine _coroutine;
        /// <summary>
        /// Optional; when it is null, no one is skipped.
        /// </summary>
        private ICollection<Character> _exclude;

        public void Setup(float radius, float duration, WeaponTarget weaponTarget, ICollection<Character> exclude = null)
        {
            _radius = radius;
            _duration = duration;
            _weaponTarget = weaponTarget;
            _exclude = exclude;
        }

        private void OnDestroy()
        {
            StopCoroutine(_coroutine);
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, _radius);
        }

        private IEnumerator HandleStiff()
        {
            // Targets are sampled only once at start, so entities that enter later are not
            // stiffened.
            var result = GetAttackableEntity(_radius);
            foreach (var entity in result)
            {
                var character = entity.GetComponent<Character>();
                if (_exclude == null || !_exclude.Contains(character))
                {
                    character.StateEffect.AddStiffEffect(_duration);
                }
            }
            // The object is destroyed only after the stiff duration has fully passed.
            yield return new WaitForSeconds(_duration);
            Destroy(gameObject);
        }

        public void StartEffect()
        {
            if (_effectVFX != null)
            {
                // Without an assigned VFX neither the stiffening nor the self-destroy runs.
                _coroutine = StartCoroutine(HandleStiff());
                _effectVFX.Setup(_radius);
                _effectVFX.PlayEffect();
            }
        }

        Entity[] GetAttackableEntity(float radius)
        {
            var list = new List<Entity>();

            var cols = Physics.OverlapSphere(transform.position, radius);
            foreach (var col in cols)
            {
                var entity = col.GetComponent<Entity>();
                if (entity != null
                    && WeaponUtils.CanAttackEntity(_weaponTarget, entity.CurrentType))
                {
                    list.Add(entity);
                }
            }
            return list.ToArray();
        }
    }
}
