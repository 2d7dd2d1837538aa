/*
 * Runs a placed trap from arming to removal. It spawns a life effect sized to the trigger radius,
 * waits a fixed arming delay, and optionally sets up an area stat at height 0.5. Then, each frame
 * until its lifetime runs out, it checks for any collider on the attack layer within the trigger
 * radius. The first hit sets off one explosion that damages every Character within the attack
 * radius, and then the trap destroys its effect and itself. All radii, damage and lifetime come
 * from the ITrapGeneralStat component on the same object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mortal.Battle
{
    public class TrapWeapon : MonoBehaviour
    {
        #region Serialize Field

        [SerializeField]
        private GameObject _lifeEffectPrefab;

        [SerializeField]
        private GameObject _explosionEffectPrefab;
        
        [SerializeField]
        private bool _triggerDestory = true;

        [SerializeField]
        private LayerMask _attackLayer;

        /// <summary>
        /// This is resolved in Awake from the same GameObject, and every stat read below depends on
        /// it.
        /// </summary>
        private ITrapGeneralStat _trapStat;

        /// <summary>
        /// During this arming delay no trigger checks run, and the delay does not count toward the
        /// trap's lifetime.
        /// </summary>
        private float _delayTime = 1f;
        
        private float _currentLifeTime;

        #endregion

        #region Unity Method

        private void Awake()
        {
            _trapStat = GetComponent<ITrapGeneralStat>();
            _currentLifeTime = 0f;
        }

        private void Start()
        {
            StartCoroutine(StartTrapCoroutine());
        }

        private void OnDrawGizmosSelected()
        {
            // In edit mode Awake has not run, so the stat is still null and no gizmos are drawn.
            if (_trapStat == null)
            {
                return;
            }
            
            Gizmos.color = Color.white;
            Gizmos.DrawWireSphere(transform.position,_trapStat.TriggerRadius);
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position,_trapStat.AttackRadius);
        }

        #endregion

        private IEnumerator StartTrapCoroutine()
        {
            var obj = Instantiate(_lifeEffectPrefab, transform.position, Quaternion.identity);
            var effect = obj.GetComponent<DropEffectVFX>();
            // The life effect is sized to the trigger radius, so it marks the area that arms the
            // explosion.
            effect.Setup(_trapStat.TriggerRadius);
            effect.PlayEffect();
            
            yield return new WaitForSeconds(_delayTime);
            
            var trapArea = GetComponent<ITrapAreaStat>();
            if (trapArea != null)
            {
                var pos = transform.position;
                // The area is placed at a fixed height of 0.5, whatever the trap's own y is.
                pos.y = 0.5f;
                trapArea.Setup(pos);
            }

            var lifeTime = _trapStat.LifeTime;
            // Lifetime is read once here, so a change to the stat after arming does not extend or
            // shorten this trap.
            while (_currentLifeTime < lifeTime)
            {
                _currentLifeTime += Time.deltaTime;
                if (IsTriggerSomething())
                {
                    if (_triggerDestory)
                    {
                        Destroy(obj.gameObject);
                    }
                    
                    // Jumping the timer to the full lifetime ends the loop after this frame. With
                    // a lifetime of 5 and a hit at 2 s, the trap explodes once, and the destroy
                    // calls below run on the next frame.
                    _currentLifeTime = lifeTime;
                    TriggerAttack();
                }
                yield return null;
            }
            
            Destroy(obj);
            Destroy(gameObject);
        }

        private bool IsTriggerSomething()
        {
            // Any single collider on the attack layer inside the trigger radius counts as a
            // trigger.
            var col = Physics.OverlapSphere(transform.position, _trapStat.TriggerRadius, _attackLayer);
            return col.Length > 0;
        }

        private void TriggerAttack()
        {
            var obj = Instantiate(_explosionEffectPrefab, transform.position, Quaternion.identity);
            var effect = obj.GetComponent<DropEffectVFX>();
            var hitRadius = _trapStat.AttackRadius;
            effect.Setup(hitRadius);
            effect.PlayEffect();
            
            // A second query uses the attack radius, which can differ from the trigger radius, so
            // targets that set it off may fall outside the damage area.
            var col = Physics.OverlapSphere(transform.position, hitRadius, _attackLayer);
            foreach (var c in col)
            {
                var chara = c.GetComponent<Character>();
                // Damage and critical outcome are computed for each target from the trap's stats
                // and that target's defence rate.
                var damage = WeaponUtils.GetDamage(_trapStat.Damage, _trapStat.CriticalRate, chara.DefenceRate);
                chara.TakeDamage(damage.Damage,damage.IsCriticalHit);
            }

            var slow = GetComponent<ISlowEffectStat>();
            if (slow != null && slow.IsTriggerSlow)
            {
                Debug.Log("Slow character");       
            }
            
        }
    }
}
