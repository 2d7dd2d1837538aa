/*
 * Runs the third warrior NPC's combat actions. It spawns its weapon and slash effect from
 * reference data, turns animation events into melee swings or a dash attack toward the current
 * target, and may drop a random trap on death. Attack1, Attack2 and BackJump only fire animation
 * triggers. Awake subscribes to the animation event component, and OnEnable rebuilds the weapon
 * and links it back to this character.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    public class WarriorNpc_03 : MonoBehaviour, IAttackCharacter, IMeleeCharacter
    {
        [Header("Warrior Setting")]
        [SerializeField][Label("武器參考資料")] private WeaponReferenceData _weaponReferenceData;
        [SerializeField][Label("武器生成點")] private Transform _weaponTransform;
        [SerializeField][Label("武器")] private MeleeWeapon _weapon= default;
        [SerializeField][Label("揮動特效生成")] private Transform _attackEffectPoint;
        [SerializeField][Label("揮動特效1")] private ParticleSystem _slashEffect;
        [SerializeField][Label("衝刺特效")] private ParticleSystem _dashEffect;

        /// <summary>
        /// Set true by the second attack event; this class never sets it back to false.
        /// </summary>
        public bool StartDashAttack { get; set; }
        /// <summary>
        /// Written only through SetInitialAssaultTime.
        /// </summary>
        public float CurrentAssaultTime { get; private set; }
        public float AttackRadius { get { return _attackRadius; } }
        public float AttackRangeAngle { get { return _attackRangeAngle; } }
        [SerializeField][Label("攻擊範圍角度")] private float _attackRangeAngle = 15f;
        [SerializeField][Label("攻擊半徑")] private float _attackRadius = 1f;
        public float UseActionRate1 { get { return _useActionRate_1; } }
        [SerializeField, MinValue(0), MaxValue(1), Label("近戰動作機率")] private float _useActionRate_1 = 0.7f;
        /// <summary>
        /// Holds the last roll from SetActionRandomValue, compared with UseActionRate1 by the state
        /// machine.
        /// </summary>
        public float ActionRandomValue { get; private set; }

        [Header("陷阱")]
        [SerializeField] private GameObject[] _trapPrefabs;
        [SerializeField, Tooltip("放置機率"), Range(0, 1)] private float _castRate = 0.5f;

        [Header("特效")]
        [SerializeField] private WarriorNpcAnimationEvent_03 _characterAnimationEvent;

        /// <summary>
        /// Cleared to 0 on each animation end event.
        /// </summary>
        private int _attackCount;

        private Character _character;
        private NpcCharacter _npcCharacter;

        private void Awake()
        {
            _character = GetComponent<Character>();
            _npcCharacter = GetComponent<NpcCharacter>();

            // The event component must be assigned in the inspector, since Awake subscribes to it
            // directly.
            _characterAnimationEvent.OnEnd += CharacterAnimationEndHandler;
            _characterAnimationEvent.OnAttack1 += CharacterAttackHandler_1;
            _characterAnimationEvent.OnAttack2 += CharacterAttackHandler_2;

            _characterAnimationEvent.OnDie += CharacterDieHandler;
        }

        private void OnEnable()
        {
            // Without reference data the inspector-assigned weapon is kept; otherwise Setup
            // replaces it before the links below are set.
            if (_weaponReferenceData != null)
            {
                var item = _weaponReferenceData.GetItem();
                Setup(item);
            }

            _weapon.MeleeCharacter = this;
            _weapon.Character = _character;
        }

        public void Setup(WeaponReferenceItem item)
        {
            //銷毀內容
            foreach (Transform child in _weaponTransform.transform)
            {
                Destroy(child.gameObject);
            }

            //銷毀內容
            foreach (Transform child in _attackEffectPoint.transform)
            {
                Destroy(child.gameObject);
            }

            //產生武器
            var fireLauncher = Instantiate(item.WeaponLauncherPrefab, _weaponTransform.transform, false);
            // _weapon is replaced here, so the MeleeCharacter and Character links set in OnEnable
            // after Setup apply to this new weapon.
            _weapon = fireLauncher.GetComponent<MeleeWeapon>();

            var fireEffect = Instantiate(item.FireVFX, _attackEffectPoint, false);
            _slashEffect = fireEffect.GetComponent<ParticleSystem>();
        }

        private void CharacterDieHandler()
        {
            // With _castRate 0.5, about half of deaths leave a trap at the body's position with no
            // rotation.
            if (CanCastTrap())
            {
                //隨機挑一個陷阱放下
                int _normalTrapID = Random.Range(0, _trapPrefabs.Length);
                // The integer Random.Range excludes its maximum, so every index drawn is valid.
                Instantiate(_trapPrefabs[_normalTrapID], transform.position, Quaternion.identity);
            }
        }

        private void CharacterAnimationEndHandler()
        {
            _attackCount = 0;
        }

        private void CharacterAttackHandler_1()
        {
            // The slash effect plays even without a target; the weapon only swings when a target
            // exists.
            if (_slashEffect != null)
            {
                _slashEffect.Play();
            }

            if (_npcCharacter.CurrentTarget == null)
            {
                return;
            }

            var forward = _npcCharacter.CurrentTarget.position.DirectionIgnoreUpAxis(transform.position);

            _weapon.Attack(forward);
        }

        private void CharacterAttackHandler_2()
        {
            // The dash flag and dodge-timer reset happen before the target check, so they apply
            // even with no target; the dash effect and swing need one.
            StartDashAttack = true;

            _npcCharacter.ResetCurrentDodgeTime();

            if (_npcCharacter.CurrentTarget == null)
            {
                return;
            }

            if (_dashEffect != null)
            {
                _dashEffect.Play();
            }

            var forward = _npcCharacter.CurrentTarget.position.DirectionIgnoreUpAxis(transform.position);

            _weapon.Attack(forward);
        }

        //設定初始衝刺時間
        public void SetInitialAssaultTime(float time)
        {
            CurrentAssaultTime = time;
        }

        //攻擊範圍辨識 (Editor Only)
        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, _attackRadius);
        }

        private bool CanCastTrap()
        {
            // With no trap prefabs, no trap is placed and no random number is drawn.
            if (_trapPrefabs.Length == 0)
            {
                return false;
            }

            //從 0~1 亂數並搭配前面設定的機率，達成放置陷阱的機率
            float f = Random.Range(0f, 1f);
            return f <= _castRate;
        }

        public void Attack1()
        {
            _character.Animation.TriggerAttack1();
        }
        public void Attack2()
        {
            _character.Animation.TriggerAttack2();
        }

        public void BackJump()
        {
            // The back jump uses the third attack trigger.
            _character.Animation.TriggerAttack3();
        }

        public void SetActionRandomValue()
        {
            // Random.value lies in [0, 1] inclusive.
            ActionRandomValue = Random.value;
        }
    }
}
