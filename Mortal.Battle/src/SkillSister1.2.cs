/*
 * A two-stage skill that damages and briefly stiffens characters inside a sphere centred on the
 * caster. Attack and Action2 run the same sphere query with the same damage and 0.15 stiffness,
 * and differ only in their hit effect and sounds. Attack plays its hit sound only when something
 * overlaps. Action2 first stops the entry effect, then always plays the dart and whoosh sounds.
 * SetCastTransform sets the shared _castCenter, which both stages and the editor gizmos read.
 */
using System.Collections;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    public class SkillSister1 : BattleSkillController
    {
        [Header("物件參考")]
        [SerializeField]
        [Label("武器發射器")]
        private WeaponLauncher _weaponLauncher;

        [Header("角色特效")]
        [SerializeField]
        [Label("進場特效")]
        private DropEffectVFX _castVFX;
        [SerializeField]
        [Label("煙塵1")]
        private ParticleSystem _dustVFX_1;
        [SerializeField]
        [Label("煙塵2")]
        private ParticleSystem _dustVFX_2;

        [Header("攻擊特效")]
        [SerializeField]
        [Label("打擊特效1")]
        private GameObject _hitVFX_1;
        [SerializeField]
        [Label("打擊特效2")]
        private GameObject _hitVFX_2;

        [Header("音效")]
        [SerializeField]
        [Label("打擊")]
        private SoundData _hitSoundVFX_1;
        [SerializeField]
        [Label("咻咻")]
        private SoundData _whooshSoundVFX;
        [SerializeField]
        [Label("飛鏢")]
        private SoundData _hitSoundVFX_2;

        [Header("技能設定")]
        [SerializeField]
        [Label("移動速度")]
        [MinValue(0)]
        private float _moveSpeed = 5f;
        [SerializeField]
        [Label("傷害")]
        [MinValue(0)]
        private int _damage = 5;

        [Header("施放範圍")]
        [SerializeField]
        [Label("攻擊半徑")]
        [MinValue(0)]
        private float _castRadius = 5f;
        [SerializeField]
        [Label("偵測半徑")]
        [MinValue(0)]
        private float _detectRadius = 5f;

        private Vector3 _castCenter;

        void OnDrawGizmosSelected()
        {
            // Recomputing the centre here lets the gizmos follow the object in the editor instead
            // of showing the last value set during a stage.
            SetCastTransform();

            // 繪製攻擊判定區域
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(_castCenter, _castRadius);

            // 繪製偵測判定區域
            Gizmos.color = Color.white;
            Gizmos.DrawWireSphere(_castCenter, _detectRadius);
        }

        public override IEnumerator Attack()
        {
            SetCastTransform();

            // With _castRadius 5, every collider on _layerMask within 5 units of the caster is
            // returned.
            Collider[] hitColliders = Physics.OverlapSphere(_castCenter, _castRadius, (int)_layerMask);
            if (hitColliders.Length > 0)
            {
                SoundManager.Instance?.PlaySound(_hitSoundVFX_1.Key);

                foreach (var hitCollider in hitColliders)
                {
                    Character targetCharacter = hitCollider.GetComponent<Character>();
                    if (targetCharacter != null)
                    {
                        var hitVFX = EffectManager.Instance.CreateVFX(_hitVFX_1, targetCharacter.EffectPoint.position);
                        hitVFX.SetActive(true);
                        hitVFX.GetComponent<ParticleSystem>().Play();

                        // Stiffness is applied before damage for each character, and its 0.15
                        // duration is fixed in code rather than set by a field.
                        targetCharacter.StateEffect.AddStiffEffect(0.15f);
                        targetCharacter.TakeDamage(_damage);

                        // One damaged character per frame; colliders without a Character are
                        // passed without a yield.
                        yield return null;
                    }
                }
            }
        }
        public override IEnumerator Action2()
        {
            // Action2 ends the entry effect before its own strike.
            _castVFX.StopEffect();
            // Both sounds play before the overlap test, so they are heard even when nothing is in
            // range.
            SoundManager.Instance?.PlaySound(_hitSoundVFX_2.Key);
            SoundManager.Instance?.PlaySound(_whooshSoundVFX.Key);

            SetCastTransform();

            Collider[] hitColliders = Physics.OverlapSphere(_castCenter, _castRadius, (int)_layerMask);
            if (hitColliders.Length > 0)
            {
                foreach (var hitCollider in hitColliders)
                {
                    Character targetCharacter = hitCollider.GetComponent<Character>();
                    if (targetCharacter != null)
                    {
                        var hitVFX = EffectManager.Instance.CreateVFX(_hitVFX_2, targetCharacter.EffectPoint.position);
                        hitVFX.SetActive(true);
                        hitVFX.GetComponent<ParticleSystem>().Play();

                        targetCharacter.StateEffect.AddStiffEffect(0.15f);
                        targetCharacter.TakeDamage(_damage);

                        yield return null;
                    }
                }
            }
        }
        void SetCastTransform()
        {
            Vector3 newPos = transform.position;
            // The centre is the caster's own position with no offset, so both stages and the
            // gizmos are centred on this object.
            _castCenter = newPos;
        }
    }
}
