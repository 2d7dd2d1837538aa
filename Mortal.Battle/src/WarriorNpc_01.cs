/*
 * Holds the first warrior NPC's combat tuning and carries out its attacks. Awake caches the
 * character components and subscribes to the animation-event relay. OnEnable can rebuild the
 * weapon and slash effect from reference data, and then binds the weapon to this character. When
 * the relay raises an attack event, the matching handler plays its effect and fires the weapon
 * toward the current target. The state classes call Attack1, Attack2 and BackJump and read the
 * tuning properties. On death, a random trap may be spawned.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using NaughtyAttributes;

namespace Mortal.Battle
{
    public class WarriorNpc_01 : MonoBehaviour, IAttackCharacter, IMeleeCharacter
    {
        #region property
        /// <summary>
        /// The jump and back-jump states raise this on entry and clear it on exit; their movement
        /// runs only while it is true.
        /// </summary>
        public bool StartJump { get; set; } = false;
        public float CurrentAssaultTime { get; private set; }
        public float AttackRadius => _attackRadius;
        public float AttackRangeAngle => _attackRangeAngle;
        public float MaxJumpDistance => _maxJumpDistance;
        public float BackJumpDistance => _backJumpDistance;
        public float BackJumpSpeed => _backJumpSpeed;
        public float JumpSpeed => _jumpSpeed;
        /// <summary>
        /// Split point for ActionRandomValue: a roll at or under it means a plain attack, and a
        /// roll above it means a jump attack.
        /// </summary>
        public float UseActionRate1 => _useActionRate_1;

        #endregion

        #region field
        [Header("Warrior Setting")]

        [SerializeField]
        [Label("武器參考資料")]
        private WeaponReferenceData _weaponReferenceData;

        [SerializeField]
        [Label("武器生成點")]
        private Transform _weaponTransform;

        [SerializeField]
        [Label("武器")]
        private MeleeWeapon _weapon;

        [SerializeField]
        [Label("攻擊範圍角度")]
        private float _attackRangeAngle = 15f;

        [SerializeField]
        [Label("攻擊半徑")]
        private float _attackRadius = 1f;

        [SerializeField]
        [Label("揮動特效生成")]
        private Transform _attackEffectPoint;

        [SerializeField]
        [Label("揮動特效1")]
        private ParticleSystem _slashEffect;

        [SerializeField]
        [Label("跳砍特效")]
        private ParticleSystem _jumpSlashEffect;

        [SerializeField]
        [Label("跳躍點最大距離")]
        private float _maxJumpDistance = 2f;

        [SerializeField]
        [Label("跳砍加速")]
        private float _jumpSpeed = 1f;

        [SerializeField]
        [Label("後跳加速")]
        private float _backJumpSpeed = 1f;

        [SerializeField]
        [Label("後跳距離")]
        private float _backJumpDistance = 1f;

        [SerializeField]
        [MinValue(0), MaxValue(1)]
        [Label("近戰動作機率")]
        private float _useActionRate_1 = 0.7f;

        private int _attackCount = 0;

        /// <summary>
        /// Re-rolled between 0 and 1 by SetActionRandomValue each time the action state is entered.
        /// </summary>
        public float ActionRandomValue { get; private set; }

        /// <summary>
        /// Chance, from 0 to 1, that a trap is dropped on death; 0.5 means about half of deaths.
        /// </summary>
        [SerializeField]
        [Tooltip("放置機率"), Range(0, 1)]
        private float _castRate = 0.5f;
        [Header("陷阱")]
        [SerializeField]
        private GameObject[] _trapPrefabs;

        [Header("特效")]
        [SerializeField]
        private WarriorNpcAnimationEvent_01 _characterAnimationEvent;

        private Character _character;
        private NpcCharacter _npcCharacter;
        #endregion

        #region unity event method
        private void Awake()
        {
            _character = GetComponent<Character>();
            _npcCharacter = GetComponent<NpcCharacter>();

            // Subscribed once in Awake, so the handlers are not added again when the object is
            // disabled and re-enabled.
            _characterAnimationEvent.OnEnd += CharacterAnimationEndHandler;
            _characterAnimationEvent.OnAttack1 += CharacterAttackHandler_1;
            _characterAnimationEvent.OnAttack2 += CharacterAttackHandler_2;
            _characterAnimationEvent.OnDie += CharacterDieHandler;
        }

        private void OnEnable()
        {
            // Without reference data, the weapon assigned in the inspector is kept; either way,
            // the weapon is bound to this character below.
            if(_weaponReferenceData != null)
            {
                WeaponReferenceItem item = _weaponReferenceData.GetItem();
                Setup(item);
            }
            _weapon.MeleeCharacter = this;
            _weapon.Character = _character;
        } 

        /// <summary>
        /// Replaces the weapon and slash effect. It clears every child under both spawn points,
        /// instantiates the item's prefabs there, and takes their MeleeWeapon and ParticleSystem.
        /// OnEnable sets the new weapon's owner references after this returns.
        /// </summary>
        public void Setup(WeaponReferenceItem item)
        {
            foreach (Transform child in _weaponTransform.transform)
            {
                Destroy(child.gameObject);
            }

            foreach (Transform child in _attackEffectPoint.transform)
            {
                Destroy(child.gameObject);
            }

            GameObject weapon = Instantiate(item.WeaponLauncherPrefab, _weaponTransform.transform, false);
            _weapon = weapon.GetComponent<MeleeWeapon>();

            GameObject effect = Instantiate(item.FireVFX, _attackEffectPoint, false);
            _slashEffect = effect.GetComponent<ParticleSystem>();
        }

        private void CharacterDieHandler()
        {
            if (CanCastTrap())
            {
                // Random.Range with int bounds excludes the upper bound, so the index stays inside
                // the array.
                int random = Random.Range(0, _trapPrefabs.Length);

                Instantiate(_trapPrefabs[random], this.transform.position, Quaternion.identity);
            }
        }

        private void CharacterAnimationEndHandler()
        {
            _attackCount = 0;
        }

        private void CharacterAttackHandler_1()
        {
            // The slash effect plays even with no target; only the weapon attack is skipped.
            if(_slashEffect != null)
            {
                _slashEffect.Play();
            }

            if(_npcCharacter.CurrentTarget == null)
            {
                return;
            }

            // The aim is worked out when the event fires, so a target that moved during the
            // wind-up is still faced.
            Vector3 direction = _npcCharacter.CurrentTarget.position.DirectionIgnoreUpAxis(transform.position);
            _weapon.Attack(direction);
        }

        private void CharacterAttackHandler_2()
        {
            if(_jumpSlashEffect != null)
            {
                _jumpSlashEffect.Play();
            }

            if (_npcCharacter.CurrentTarget == null)
            {
                return;
            }

            Vector3 direction = _npcCharacter.CurrentTarget.position.DirectionIgnoreUpAxis(transform.position);
            _weapon.Attack(direction);
        }

        public void SetInitialAssaultTime(float time)
        {
            CurrentAssaultTime = time;
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, _attackRadius);
        }
        #endregion

        #region public method
        #endregion

        #region private method
        private bool CanCastTrap()
        {
            // An empty trap list never spawns anything and skips the roll.
            if(_trapPrefabs.Length == 0)
            {
                return false;
            }

            float value = Random.Range(0f, 1f);
            return value <= _castRate;
        } 

        #endregion


        public void Attack1()
        {
            _character.Animation.TriggerAttack1();
        }

        public void Attack2()
        {
            _character.Animation.TriggerAttack2();
        }

        /// <summary>
        /// The back jump uses the third attack animation trigger.
        /// </summary>
        public void BackJump()
        {
            _character.Animation.TriggerAttack3();
        }

        public void SetActionRandomValue()
        {
            ActionRandomValue = Random.value;
        }
    }
}
