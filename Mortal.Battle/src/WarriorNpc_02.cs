/*
 * Melee warrior npc component that equips a weapon, plays slash and dash effects and swings at the
 * current target when its animation event component raises attack events. Awake caches the
 * character components and subscribes the handlers. OnEnable can rebuild the weapon and slash
 * effect from reference data and then links the weapon back to this npc. Attack1, Attack2 and
 * BackJump only set animation triggers, and SetActionRandomValue stores a roll that callers
 * compare with UseActionRate1. When the die event is raised, the npc may leave a random trap
 * behind.
 */
using UnityEngine.Serialization;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    public class WarriorNpc_02 : MonoBehaviour, IAttackCharacter, IMeleeCharacter
    {
        [Header("Warrior Setting"), SerializeField, Label("武器參考資料")]
        private WeaponReferenceData _weaponReferenceData;
        
        [SerializeField, Label("武器生成點")]
        private Transform _weaponTransform;
        
        [SerializeField, Label("武器")]
        private MeleeWeapon _weapon;

        [SerializeField, Label("揮動特效生成")]
        private Transform _attackEffectPoint;

        [SerializeField, Label("揮動特效1")]
        private ParticleSystem _slashEffect;

        [SerializeField, Label("衝刺特效")]
        private ParticleSystem _dashEffect;
        
        [SerializeField, Label("攻擊範圍角度")]
        private float _attackRangeAngle = 15;
        
        [SerializeField, Label("攻擊半徑")]
        private float _attackRadius = 1;

        [SerializeField, Label("衝刺攻擊加速")]
        private float _dashAttackSpeed = 2.0f;
        
        [SerializeField, Label("衝刺攻擊時間")]
        private float _maxDashAttackTime = 2.0f;

        [SerializeField,MinValue(0),MaxValue(1), Label("近戰動作機率")]
        private float _useActionRate_1 = 0.7f;
        
        [Header("陷阱")]
        [SerializeField]
        private GameObject[] _trapPrefabs;

        [SerializeField, Tooltip("放置機率")]
        [Range(0, 1)]
        private float _castRate = 0.5f;

        [Header("特效")] [SerializeField] 
        private WarriorNpcAnimationEvent_02 _characterAnimationEvent;

        private int _attackCount;

        private Character _character;
        
        private NpcCharacter _npcCharacter;

        public  bool StartDashAttack { get; set; }

        public float CurrentAssaultTime { get; private set; }

        public float AttackRadius => _attackRadius;

        public float AttackRangeAngle => _attackRangeAngle;

        public float DashAttackSpeed => _dashAttackSpeed;

        public float MaxDashAttackTime => _maxDashAttackTime;

        public float UseActionRate1 => _useActionRate_1;

        public float ActionRandomValue { get; private set; }

        private void Awake()
        {
            _character = GetComponent<Character>();
            _npcCharacter = GetComponent<NpcCharacter>();
            
            // The handlers are added once in Awake, and this class removes none of them.
            _characterAnimationEvent.OnEnd += CharacterAnimationEndHandler;
            _characterAnimationEvent.OnAttack1 += CharacterAttackHandler_1;
            _characterAnimationEvent.OnAttack2 += CharacterAttackHandler_2;
            
            _characterAnimationEvent.OnDie += CharacterDieHandler;
        }

        private void OnEnable()
        {
            // Without reference data, the weapon and slash effect assigned in the inspector stay
            // in use.
            if(_weaponReferenceData != null)
            {
                var weaponReferenceItem = _weaponReferenceData.GetItem();
                Setup(weaponReferenceItem);
            }

            // Linking comes after Setup so the newly built weapon, not the one just destroyed,
            // receives this npc and its character.
            _weapon.MeleeCharacter = this;
            _weapon.Character = _character;
        }

        public void Setup(WeaponReferenceItem item)
        {
            // Destroy takes effect at the end of the frame, so the old children still exist while
            // the new instances are being added.
            foreach(Transform child in _weaponTransform.transform)
            {
                GameObject.Destroy(child.gameObject);
            }
            
            foreach(Transform child in _attackEffectPoint.transform)
            {
                GameObject.Destroy(child.gameObject);
            }
            
            //檢視武器物件
            var go1 = Instantiate(item.WeaponLauncherPrefab, _weaponTransform.transform, false);
            // With worldPositionStays false, each instance sits at its parent's local origin; the
            // weapon and effect are read from the new instances, so a prefab lacking MeleeWeapon
            // or ParticleSystem leaves the matching field null.
            _weapon = go1.GetComponent<MeleeWeapon>();
            
            var go2 = Instantiate(item.FireVFX, _attackEffectPoint, false);
            _slashEffect = go2.GetComponent<ParticleSystem>();
        }

        private void CharacterDieHandler()
        {
            if(CanCastTrap())
            {
                // Integer Random.Range excludes the maximum, so three prefabs give index 0, 1 or
                // 2.
                var index = Random.Range(0, _trapPrefabs.Length);
                Instantiate(_trapPrefabs[index], transform.position, Quaternion.identity);
            }
        }

        private void CharacterAnimationEndHandler()
        {
            _attackCount = 0;
        }

        private void CharacterAttackHandler_1()
        {
            // The slash effect plays even with no target; only the weapon swing needs one.
            if(_slashEffect != null)
            {
                _slashEffect.Play();
            }
            
            // 普通攻擊
            if (_npcCharacter.CurrentTarget == null) return;

            var direction = _npcCharacter.CurrentTarget.position.DirectionIgnoreUpAxis(transform.position);
            _weapon.Attack(direction);
        }

        private void CharacterAttackHandler_2()
        {
            // The dash flag and the dodge-time reset happen before the target check, so they apply
            // even when no target is set.
            StartDashAttack = true;
            _npcCharacter.ResetCurrentDodgeTime();
            
            //衝刺攻擊
            if (_npcCharacter.CurrentTarget == null) return;

            if(_dashEffect != null)
            {
                _dashEffect.Play();
            }
            
            var direction = _npcCharacter.CurrentTarget.position.DirectionIgnoreUpAxis(transform.position);
            _weapon.Attack(direction);
        }

        /// <summary>
        /// Stores the assault time as given; nothing in this class changes it afterwards.
        /// </summary>
        public void SetInitialAssaultTime(float time)
        {
            CurrentAssaultTime = time;
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, _attackRadius);
        }

        private bool CanCastTrap()
        {
            // An empty array returns false before any roll, so CharacterDieHandler never indexes
            // an empty array.
            if(_trapPrefabs.Length == 0) return false;

            // Both ends are inclusive: _castRate 0.5 drops a trap about half the time, and 1
            // always drops one.
            return Random.Range(0,1.0f) <= _castRate;
        }

        public void Attack1()
        {
            // Only sets the animation trigger; the weapon swing happens in
            // CharacterAttackHandler_1 when the event component raises OnAttack1.
            _character.Animation.TriggerAttack1();
        }

        public void Attack2()
        {
            _character.Animation.TriggerAttack2();
        }
        
        public void BackJump()
        {
            _character.Animation.TriggerAttack3();
        }

        public void SetActionRandomValue()
        {
            // Random.value lies in 0–1 inclusive, and the stored roll is kept until the next call.
            ActionRandomValue = UnityEngine.Random.value;
        }
    }
}
