/*
 * Throws a weapon at one randomly chosen Character within a radius around the object. Init mirrors
 * the body to face the sign of direction.x. Attack overlaps a sphere at the object's own position
 * and hands the chosen target's position to the launcher. Action1 and Action2 start and stop the
 * charge effect. Each stretch of code between yields is wrapped in a Begin/End pair that closes
 * before every yield or exit.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;
using LegendOfMortalAccessibilityMod;

namespace Mortal.Battle
{
    public class SkillGirl6 : BattleSkillController
    {
        [HeaderAttribute("物件參考")] [SerializeField]
        private GameObject _render;

        [SerializeField] private WeaponLauncher _weaponLauncher;

        [HeaderAttribute("角色特效")]
        [SerializeField] [Label("集氣特效")] private ParticleSystem _chargeVFX;

        [SerializeField] [Label("丟特效")] private ParticleSystem _throwVFX_1;

        private Vector3 _castCenter;

        /// <summary>
        /// Centred on the object itself, matching the sphere Attack uses.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, _attackRadius);
        }

        [HeaderAttribute("技能設定")]
        [SerializeField] [Label("攻擊半徑")] private float _attackRadius = 10f;


        public override IEnumerator Init(Vector3 direction)
        {
            AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
            yield return base.Init(direction);
            AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);

            Vector3 body_scale = _body.localScale;
            float dir_x = 1;
            // Zero or positive x faces right; negative x flips the body's X scale to -1.
            if (direction.x >= 0)
            {
                dir_x = 1;
            }
            else
            {
                dir_x = -1;
            }
            body_scale.x = dir_x;
            _body.localScale = body_scale;
            AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
        }

        public override IEnumerator Attack()
        {
            AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            // The search sphere is centred on the object, not offset in front of it.
            Collider[] colloder_array = Physics.OverlapSphere(transform.position, _attackRadius, _layerMask);

            if (colloder_array.Length == 0)
            {
                AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
                yield break;
            }

            // Integer Random.Range leaves out the upper bound, so i runs from 0 to Length-1 and
            // every overlapped collider is equally likely.
            int i = Random.Range(0, colloder_array.Length);

            Character chr = colloder_array[i].GetComponent<Character>();
            // If the chosen collider has no Character, nothing is launched and no second pick is
            // made, so the attack can miss even with characters in range.
            if (chr != null)
            {
                // Aims at the character's transform position and waits one frame after the launch.
                _weaponLauncher.Launch(chr.transform.position, 1f);
                AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
                yield return null;
                AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            }
            AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
        }

        public override IEnumerator Action1()
        {
            AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            // Action1 starts the charge particles and Action2 stops them, so the two are meant to
            // run as a pair around the charge.
            _chargeVFX.Play();
            AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
            yield return null;
            AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
        }

        public override IEnumerator Action2()
        {
            AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            _chargeVFX.Stop();
            AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
            yield return null;
            AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
        }

    }
}
