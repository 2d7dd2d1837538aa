/*
 * Runs a timed damage zone. After StartEffect, a coroutine wakes once per second and finds every
 * Entity inside the radius that the weapon target allows. It then damages each one's Character
 * through WeaponUtils.GetDamage, so the target's defence reduces the hit. Setup must come before
 * StartEffect, because the VFX is sized from the radius at that point. When the ticks run out, the
 * zone stops its VFX and destroys its own GameObject.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mortal.Battle
{
    public class AreaEffectDamage : MonoBehaviour
    {
        [SerializeField] private float _radius = 2;
        [SerializeField] private float _duration = 3;
        [SerializeField] private int _damage = 1;
        [SerializeField] private WeaponTarget _weaponTarget = WeaponTarget.All;
        [SerializeField] AreaEffectVFX _areaEffectVFX;
        /// <summary>
        /// Fixed tick interval in seconds; unlike the other settings it is not serialized, so the
        /// inspector cannot change it.
        /// </summary>
        private float _dealTime = 1;
        private Coroutine _coroutine;

        public void Setup(float radius, float duration, int damage)
        {
            _radius = radius;
            _duration = duration;
            _damage = damage;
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

        private IEnumerator StartDamageCoroutine()
        {
            var waitForSeconds = new WaitForSeconds(_dealTime);
            // The tick count is the duration rounded up, so 2.5 s gives 3 ticks, landing at 1 s, 2
            // s and 3 s.
            var maxCount = Mathf.CeilToInt(_duration);
            var count = 0;
            while (count < maxCount)
            {
                // The wait comes before the first hit, so nothing is damaged the moment the zone
                // appears.
                yield return waitForSeconds;
                count++;
                // The sphere is queried again on every tick, so targets that walk in or out
                // between ticks are picked up or dropped.
                var result = GetAttackableEntity(_radius);
                foreach (var entity in result)
                {
                    var character = entity.GetComponent<Character>();
                    // A crit rate of 0 is passed, and the target's DefenceRate is used as the
                    // defence fraction in GetDamage.
                    var weaponDamageResult = WeaponUtils.GetDamage(_damage, 0f, character.DefenceRate);
                    character.TakeDamage(weaponDamageResult.Damage, weaponDamageResult.IsCriticalHit, true, null);
                }
            }
            _areaEffectVFX.StopEffect();
            Destroy(gameObject);
        }

        public void StartEffect()
        {
            _coroutine = StartCoroutine(StartDamageCoroutine());
            _areaEffectVFX.Setup(_radius);
            _areaEffectVFX.PlayEffect();
        }

        protected Entity[] GetAttackableEntity(float radius)
        {
            var list = new List<Entity>();
            // Only colliders whose GameObject has an Entity, and whose type CanAttackEntity
            // accepts for the configured target, are kept.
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
