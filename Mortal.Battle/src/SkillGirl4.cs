/*
 * Places a circular hit area a set distance in front of the object, shows a drop effect there, and
 * on Attack damages every Character inside it. Init sets facing from the sign of direction.x,
 * mirrors the body, stores a unit facing vector, moves the cast effect out to the hit distance and
 * sizes it to the radius. Intro plays that effect, Attack recomputes the centre through
 * SetCastTransform and overlaps a sphere there, and Action1 stops the effect. Attack needs Init to
 * have run first, since a zero _direction puts the centre on the object itself.
 */
using System.Collections;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;
using LegendOfMortalAccessibilityMod;

namespace Mortal.Battle
{
    public class SkillGirl4 : BattleSkillController
    {
        [HeaderAttribute("角色特效")]
        [SerializeField] [Label("進場特效")] private DropEffectVFX _castVFX;

        [SerializeField] [Label("煙塵1")] private ParticleSystem _dustVFX_1;

        [SerializeField] [Label("煙塵2")] private ParticleSystem _dustVFX_2;

        [HeaderAttribute("攻擊特效")]
        [SerializeField] [Label("打擊特效1")] private GameObject _hitVFX_1;

        [HeaderAttribute("音效")]
        [SerializeField] [Label("打擊")] private SoundData _hitSoundVFX_1;

        /// <summary>
        /// Centre of the hit sphere; SetCastTransform recomputes it right before both the gizmo and
        /// Attack read it.
        /// </summary>
        private Vector3 _castCenter;

        /// <summary>
        /// Recomputing first lets the red circle follow edits to facing, distance and radius;
        /// before Init the facing is zero, so the circle sits on the object.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            SetCastTransform();
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(_castCenter, _castRadius);
        }

        /// <summary>
        /// Centre is the position plus facing times distance: at (3,0,0), facing (-1,0,0) and
        /// distance 1 it lands at (2,0,0).
        /// </summary>
        private void SetCastTransform()
        {
            Vector3 pos = transform.position;
            pos += _direction * _castDitance;

            _castCenter = pos;
        }

        [HeaderAttribute("物件參考")]
        [HeaderAttribute("技能設定")]
        [SerializeField] [Label("傷害")] [MinValue(0)] private int _damage = 5;

        [SerializeField] [Label("爆擊率")] private float _criticalRate = 0.5f;

        [HeaderAttribute("施放範圍")]
        [SerializeField] [Label("攻擊半徑")] [MinValue(0)] private float _castRadius = 5f;

        /// <summary>
        /// Init overwrites this with a unit X vector, so the inspector value only shows in the
        /// gizmo before Init runs.
        /// </summary>
        [SerializeField] [Label("攻擊方向")] private Vector3 _direction = Vector3.zero;

        [SerializeField] [Label("攻擊距離")] private float _castDitance = 1f;

        public override IEnumerator Init(Vector3 direction)
        {
            // Each stretch of code between yields is wrapped in a Begin/End pair, and End always
            // comes before a yield or an exit, so the pair never stays open across a frame.
            AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
            yield return base.Init(direction);
            AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);

            Vector3 body_scale = _body.localScale;
            float dir_x = 1;
            // Zero or positive x faces right; direction.x = -0.2 gives -1 and mirrors the body.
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
            _direction = new Vector3(dir_x, 0, 0);

            // Only local x changes, putting the drop effect at the hit distance while keeping its
            // y and z.
            Vector3 cast_vfx_pos = _castVFX.transform.localPosition;
            cast_vfx_pos.x = _castDitance;
            _castVFX.transform.localPosition = cast_vfx_pos;

            _castVFX.Setup(_castRadius);
            AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
        }

        public override IEnumerator Intro()
        {
            AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            _castVFX.PlayEffect();
            AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
            yield return null;
            AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
        }

        public override IEnumerator Attack()
        {
            AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            SetCastTransform();
            // 偵測

            Collider[] colloder_array = Physics.OverlapSphere(_castCenter, _castRadius, _layerMask);

            // No overlap means no sound, effect or damage.
            if (colloder_array.Length == 0)
            {
                AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
                yield break;
            }
            // Plays once per attack when anything overlaps, even if none of the colliders carries
            // a Character.
            SoundManager.Instance?.PlaySound(_hitSoundVFX_1.Key);

            foreach (Collider col in colloder_array)
            {
                Character chr = col.GetComponent<Character>();
                if (chr != null)
                {
                    GameObject go = EffectManager.Instance.CreateVFX(_hitVFX_1, chr.EffectPoint.position);
                    go.SetActive(true);
                    go.GetComponent<ParticleSystem>().Play();

                    // Damage and critical outcome are rolled separately for each target from the
                    // base damage and crit rate.
                    WeaponDamageResult result = WeaponUtils.GetDamage(_damage, _criticalRate);
                    chr.TakeDamage(result.Damage, result.IsCriticalHit, false);

                    AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
                    // One frame passes after each damaged target, so hits on several characters
                    // land on successive frames.
                    yield return null;
                    AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
                }
            }
            AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
        }

        public override IEnumerator Action1()
        {
            AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            _castVFX.StopEffect();
            AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
            yield return null;
            AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
        }
    }
}
