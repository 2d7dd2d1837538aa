/*
 * Runs a timed status zone, ticking like the damage zone. On each tick it applies a weapon effect
 * stat to every allowed Character in range and can also deal flat damage.
 * AreaEffectStateController and TrapAreaStatController spawn it and call Setup and then
 * StartEffect. After the last tick it stops its VFX and destroys its GameObject.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mortal.Battle
{
    public class AreaEffectState : MonoBehaviour
    {
        [SerializeField] private float _radius = 2;
        [SerializeField] private float _duration = 3;
        [SerializeField] private int _dealDamage = 1;
        [SerializeField] private int _value = 1;
        [SerializeField] private WeaponEffectType _weaponType;
        [SerializeField] private WeaponTarget _weaponTarget = WeaponTarget.All;
        /// <summary>
        /// Seconds between ticks; unlike the damage zone, this one is serialized and can be tuned.
        /// </summary>
        [SerializeField] private float _dealTime = 1;
        [SerializeField] DropEffectVFX _effectVFX;
        private WeaponEffectStatData _effectStatData;
        private Coroutine _coroutine;

        public void Setup(float radius, float duration, int damage, WeaponTarget weaponTarget, WeaponEffectStatData effectStatData)
        {
            _radius = radius;
            _duration = duration;
            _dealDamage = damage;
            // May be null, as TrapAreaStatController passes it; the ticks then only deal damage.
            _effectStatData = effectStatData;
            _weaponTarget = weaponTarget;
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
            // The tick count depends only on the duration. A duration of 3 gives 3 ticks whatever
            // _dealTime is, so a _dealTime of 0.5 fits those 3 ticks into 1.5 s.
            var maxCount = Mathf.CeilToInt(_duration);
            var count = 0;
            while (count < maxCount)
            {
                yield return waitForSeconds;
                count++;
                var result = GetAttackableEntity(_radius);
                foreach (var entity in result)
                {
                    var character = entity.GetComponent<Character>();
                    if (_effectStatData != null)
                    {
                        // A rate of 1 is passed on every tick, so a target that stays in the zone
                        // receives the effect value once per tick.
                        WeaponUtils.AddEffectValue(character, 1, _effectStatData);
                    }
                    // A damage of 0 makes a pure status zone. Damage here is flat: it bypasses
                    // GetDamage, crits and defence.
                    if (_dealDamage > 0)
                    {
                        character.TakeDamage(_dealDamage, false, false, null);
                    }
                }
            }
            _effectVFX.StopEffect();
            Destroy(gameObject);
        }

        public void StartEffect()
        {
            // Without an assigned VFX the coroutine never starts, so no ticks run.
            if (_effectVFX != null)
            {
                _coroutine = StartCoroutine(StartDamageCoroutine());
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
