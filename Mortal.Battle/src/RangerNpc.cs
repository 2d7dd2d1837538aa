/*
 * Drives a ranged NPC. Awake connects the animation's attack event to a handler that plays the
 * fire effect and sound, then launches a projectile at the current target. The launcher and fire
 * effect can be rebuilt from weapon reference data, which replaces whatever sits under the
 * launcher and effect points, so the serialized _weaponLauncher and _attackEffect are used only
 * when no reference data is set. Attack1 only starts the attack animation, and the shot itself
 * happens when the animation reports its attack moment.
 */
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// 弓箭角色 NPC
    /// </summary>
    public class RangerNpc : MonoBehaviour, IAttackCharacter
    {
        [SerializeField]
        [Label("攻擊特效產生點")]
        private Transform _attackEffectPoint;

        /// <summary>
        /// 發射器產生點
        /// </summary>
        [SerializeField]
        [Label("發射器產生點")]
        private Transform _launcherPoint;

        [SerializeField]
        [Label("開發項目參考")]
        private WeaponReferenceData _weaponReferenceData;

        [SerializeField]
        private ParticleSystem _attackEffect;

        /// <summary>
        /// 弓箭發射器
        /// </summary>
        [SerializeField]
        private WeaponLauncher _weaponLauncher;

        [SerializeField]
        [Range(0, 1)]
        [Tooltip("開始進行閃避動作的血量百分比")]
        private float _dodgeHealthPct = 0.25f;

        [SerializeField]
        private CharacterAnimationEvent _characterAnimationEvent;

        [SerializeField]
        private SoundData _attackSound;

        private Character _character;

        private NpcCharacter _npcCharacter;

        private void Awake()
        {
            Init();
        }

        /// <summary>
        /// Skips the shot when no target entity is set. Otherwise the projectile goes to the
        /// target's current position, scaled by the character's attack multiplier rate.
        /// </summary>
        private void CharacterAttackHandler()
        {
            if (_npcCharacter.CurrentTargetEntity == null)
            {
                return;
            }

            _attackEffect.Play();
            SoundManager.Instance.PlaySound(_attackSound.Key);
            _weaponLauncher.Launch(_npcCharacter.CurrentTarget.position, _character.AttackMultiplier.Rate);
        }

        /// <summary>
        /// 應該要進行閃避
        /// </summary>
        /// <returns></returns>
        protected bool ShouldeDodge()
        {
            // The comparison is strict: with the default 0.25, health at 20% dodges but health at
            // exactly 25% does not.
            return _character.Health.CurrentHealthPct < _dodgeHealthPct;
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            _character = GetComponent<Character>();
            _npcCharacter = GetComponent<NpcCharacter>();
            _characterAnimationEvent.OnAttack += CharacterAttackHandler;
            if (_weaponReferenceData != null)
            {
                WeaponReferenceItem item = _weaponReferenceData.GetItem();
                Setup(item);
            }
        }

        /// <summary>
        /// 設置
        /// </summary>
        /// <param name="item"></param>
        public void Setup(WeaponReferenceItem item)
        {
            // Clearing both points first means a second Setup call does not leave the previous
            // launcher and effect alongside the new ones.
            foreach (Transform child in _launcherPoint.transform)
            {
                Destroy(child.gameObject);
            }

            foreach (Transform child in _attackEffectPoint.transform)
            {
                Destroy(child.gameObject);
            }

            GameObject launcherObj = Instantiate(item.WeaponLauncherPrefab, _launcherPoint.transform, false);
            _weaponLauncher = launcherObj.GetComponent<WeaponLauncher>();
            GameObject weaponObj = Instantiate(item.FireVFX, _attackEffectPoint, false);
            _attackEffect = weaponObj.GetComponent<ParticleSystem>();
        }

        public void Attack1()
        {
            _character.Animation.TriggerAttack1();
        }
    }
}
