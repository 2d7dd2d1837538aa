/*
 * Runs a dash-and-strike skill. Action1 sizes and plays the entrance effect to _castRadius. It
 * then picks a random overlapping collider within _detectRadius, or a random point in that circle
 * when none overlaps, and moves toward it each frame on the horizontal plane. Attack and Action2
 * each hit every Character within _castRadius of the current position, applying a 0.15 stiff
 * effect and fixed _damage. The two differ only in effects and sounds, and Action2 also stops the
 * entrance effect. Every query first refreshes the shared _castCenter through SetCastTransform.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;
using Mortal.Core;
using LegendOfMortalAccessibilityMod;
namespace Mortal.Battle
{
    public class SkillSister1 : BattleSkillController
    {
        [Header("物件參考")]
        [SerializeField, Label("武器發射器")]
        private WeaponLauncher _weaponLauncher;

        [Header("角色特效")]
        [SerializeField, Label("進場特效")]
        private DropEffectVFX _castVFX;
        [SerializeField, Label("煙塵1")]
        private ParticleSystem _dustVFX_1;
        [SerializeField, Label("煙塵2")]
        private ParticleSystem _dustVFX_2;
        
        [Header("攻擊特效")]
        [SerializeField, Label("打擊特效1")]
        private GameObject _hitVFX_1;
        [SerializeField, Label("打擊特效2")]
        private GameObject _hitVFX_2;

        #region 設定
        [Header("技能設定")]
        [SerializeField, Label("移動速度"), MinValue(0)]
        private float _moveSpeed = 5f;
        [SerializeField, Label("傷害"), MinValue(0)]
        private int _damage = 5;

        [Header("施放範圍")]
        [SerializeField, Label("攻擊半徑"), MinValue(0)]
        private float _castRadius = 5f;
        [SerializeField, Label("偵測半徑"), MinValue(0)]
        private float _detectRadius = 5f;
        /// <summary>
        /// Holds the center for every overlap query and gizmo. Call SetCastTransform to refresh it
        /// before use, because it is only a copy of transform.position at that moment.
        /// </summary>
        private Vector3 _castCenter;
        #endregion
        #region 音效
        [Header("音效")]
        [SerializeField, Label("打擊")]
        private SoundData _hitSoundVFX_1;
        [SerializeField, Label("咻咻")]
        private SoundData _whooshSoundVFX;
        [SerializeField, Label("飛鏢")]
        private SoundData _hitSoundVFX_2;
        #endregion
        private void OnDrawGizmosSelected()
        {
            // Recomputed here so the gizmos follow the object in the editor before any skill step
            // has run.
            SetCastTransform();
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(_castCenter, _castRadius);
            Gizmos.color = Color.white;
            Gizmos.DrawWireSphere(_castCenter, _detectRadius);
        }

        private void SetCastTransform()
        {
            Vector3 center = transform.position;
            _castCenter = center;
        }

        public override IEnumerator Action1()
        {
            // Sized to the strike radius, not the detect radius. The effect stays on until Action2
            // stops it.
            _castVFX.Setup(_castRadius);
            _castVFX.PlayEffect();
            SetCastTransform();
            Mortal.Core.SoundManager.Instance?.PlaySound(_whooshSoundVFX.Key);

            //找到目標座標
            Collider[] cols = Physics.OverlapSphere(_castCenter, _detectRadius, (int)_layerMask);
            Vector3 targetPosition;
            if (cols.Length > 0)
            {
                // The int Range excludes its upper bound, so index runs from 0 to Length-1. Any
                // overlapping collider can be picked, even one without a Character.
                int index = UnityEngine.Random.Range(0, cols.Length);
                Collider col = cols[index];
                targetPosition = col.transform.position;
            } else {
                // A random point in the unit circle is scaled and mapped onto the XZ plane. For
                // example, (0.5,-0.2) times 5 gives x+2.5 and z-1.0 from the center.
                var pos = Random.insideUnitCircle * _detectRadius;
                targetPosition = _castCenter;
                targetPosition.x += pos.x;
                targetPosition.z += pos.y;
            }
            Vector3 currentPos = transform.position;
            // Matching the target height keeps both the movement and the distance check
            // horizontal.
            targetPosition.y = currentPos.y;

            float distance = Vector3.Distance(currentPos, targetPosition);

            // Action1 ends only once the skill is within 0.1 units of the target. Each frame it
            // steps dir scaled by _moveSpeed and the frame time.
            while (distance > 0.1f)
            {
                //移動到目標位置
                var dir = Vector3Extensions.DirectionIgnoreUpAxis(targetPosition, currentPos);
                currentPos += dir * _moveSpeed * Time.deltaTime;
                transform.position = currentPos;
                distance = Vector3.Distance(currentPos, targetPosition);

                yield return null;
            }
        }
        public override IEnumerator Attack()
        {
            SetCastTransform();
            // Centered on wherever the skill stands now, so after Action1 this is where the dash
            // stopped.
            Collider[] cols = Physics.OverlapSphere(_castCenter, _castRadius, (int)_layerMask);
            if (cols.Length > 0)
            {
                // Plays once per call when anything overlaps, even if none of the colliders has a
                // Character.
                Mortal.Core.SoundManager.Instance?.PlaySound(_hitSoundVFX_1.Key);
                foreach (var col in cols)
                {
                    Character character = col.GetComponent<Character>();
                    if (character != null)
                    {
                        GameObject vfx = EffectManager.Instance.CreateVFX(_hitVFX_1, character.EffectPoint.position);
                        vfx.SetActive(true);
                        vfx.GetComponent<ParticleSystem>().Play();
                        // The stiff effect is added before the damage on each target.
                        character.StateEffect.AddStiffEffect(0.15f);
                        AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
                        character.TakeDamage(_damage);
                        AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
                        // Handles one target per frame.
                        yield return null;
                    }
                }
            }
        }

        public override IEnumerator Action2()
        {
            // Both sounds play whether or not anything is hit.
            _castVFX.StopEffect();
            Mortal.Core.SoundManager.Instance?.PlaySound(_hitSoundVFX_2.Key);
            Mortal.Core.SoundManager.Instance?.PlaySound(_whooshSoundVFX.Key);
            SetCastTransform();
            Collider[] cols = Physics.OverlapSphere(_castCenter, _castRadius, (int)_layerMask);
            if (cols.Length > 0)
            {
                foreach (var col in cols)
                {
                    Character character = col.GetComponent<Character>();
                    if (character != null)
                    {
                        // Same hit steps as Attack but with the second hit effect. A target still
                        // in range for both Attack and Action2 takes _damage twice.
                        GameObject vfx = EffectManager.Instance.CreateVFX(_hitVFX_2, character.EffectPoint.position);
                        vfx.SetActive(true);
                        vfx.GetComponent<ParticleSystem>().Play();
                        character.StateEffect.AddStiffEffect(0.15f);
                        AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
                        character.TakeDamage(_damage);
                        AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
                        yield return null;
                    }
                }
            }
        }
    }
}
