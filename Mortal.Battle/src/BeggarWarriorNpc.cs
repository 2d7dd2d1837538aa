/*
 * Drives a melee NPC's weapon, slash effect and trap drop from animation events, and exposes its
 * attack geometry, fake-death threshold and assault time to the state machine and its transitions.
 * Awake subscribes to CharacterAnimationEvent. OnEnable may rebuild the weapon and effect from
 * WeaponReferenceData, then links the current MeleeWeapon back to this component and its
 * Character. Attack1 picks an attack animation by level, and each attack event fires the weapon
 * toward the current target. The end event resets the per-animation hit counter, and the die event
 * may leave a random trap.
 */
using UnityEngine;
using NaughtyAttributes;
using Random = UnityEngine.Random;

namespace Mortal.Battle
{
    /// <summary>
    /// 乞丐武士狀態機
    /// </summary>
    public class BeggarWarriorNpc : MonoBehaviour, IAttackCharacter, IMeleeCharacter, IFakeDieCharacter
    {
        #region IAttackCharacter
        /// <summary>
        /// Set only through SetInitialAssaultTime; nothing in this class changes it afterwards.
        /// </summary>
        public float CurrentAssaultTime { get; private set; }
        public float AttackRadius
        {
            get
            {
                return _attackRadius;
            }
        }
        public float AttackRangeAngle
        {
            get
            {
                return _attackRangeAngle;
            }
        }
        #endregion

        /// <summary>
        /// 裝死血量百分比
        /// </summary>
        public float FakeDieHealthPct
        {
            get
            {
                return _fakeDieHealthPct;
            }
        }

        /// <summary>
        /// 血量是否已經低於一次
        /// </summary>
        public bool AlreadyTriggerFakeDie { get; set; }

        /// <summary>
        /// 武器擺放參考資料
        /// </summary>
        [SerializeField]
        [Label("武器參考資料")]
        private WeaponReferenceData _weaponReferenceData;

        /// <summary>
        /// 武器生成點
        /// </summary>
        [SerializeField]
        [Label("武器生成點")]
        private Transform _weaponTransform;

        /// <summary>
        /// 近戰武器
        /// </summary>
        [SerializeField]
        [Label("武器")]
        private MeleeWeapon _weapon;

        /// <summary>
        /// 揮砍特效生成點
        /// </summary>
        [SerializeField]
        [Label("揮動特效生成")]
        private Transform _attackEffectPoint;

        /// <summary>
        /// 揮砍特效
        /// </summary>
        [SerializeField]
        [Label("揮動特效")]
        private ParticleSystem _slashEffect;

        /// <summary>
        /// 裝死血量百分比, 0 = 不會裝死
        /// </summary>
        [SerializeField]
        [Label("裝死血量百分比")]
        [Min(0)]
        [MaxValue(1)]
        [Header("Warrior Setting")]
        private float _fakeDieHealthPct = 0.5f;

        /// <summary>
        /// 攻擊等級
        /// </summary>
        [SerializeField]
        private int _attackLevel = 1;

        /// <summary>
        /// 攻擊範圍角度
        /// </summary>
        [SerializeField]
        [Tooltip("攻擊範圍角度")]
        private float _attackRangeAngle = 15;

        /// <summary>
        /// 攻擊範圍半徑
        /// </summary>
        [SerializeField]
        [Tooltip("攻擊半徑")]
        private float _attackRadius = 1;

        /// <summary>
        /// 可放置的陷阱
        /// </summary>
        [SerializeField]
        [Header("陷阱")]
        private GameObject[] _trapPrefabs;

        /// <summary>
        /// 施放機率
        /// </summary>
        [SerializeField]
        [Range(0, 1)]
        [Tooltip("放置機率")]
        private float _castRate = 0.5f;

        /// <summary>
        /// 動畫事件
        /// </summary>
        [SerializeField]
        [Header("特效")]
        private CharacterAnimationEvent _characterAnimationEvent;

        /// <summary>
        /// Counts the attack events within one animation and is reset to 0 by the end event.
        /// </summary>
        private int _attackCount = 0;
        private Character _character;
        private NpcCharacter _npcCharacter;

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, _attackRadius);
        }

        private void Awake()
        {
            _character = GetComponent<Character>();
            _npcCharacter = GetComponent<NpcCharacter>();
            // Subscribing in Awake rather than OnEnable adds the handlers once per object, not
            // again on each re-enable.
            _characterAnimationEvent.OnEnd += CharacterAnimationEndHandler;
            _characterAnimationEvent.OnAttack += CharacterAttackHandler;
            _characterAnimationEvent.OnDie += CharacterDieHandler;
        }

        private void OnEnable()
        {
            // Without reference data, the serialized weapon and slash effect are used as they are.
            if (_weaponReferenceData != null)
            {
                WeaponReferenceItem item = _weaponReferenceData.GetItem();
                Setup(item);
            }
            // These links are set after Setup so that the newly spawned weapon, not the destroyed
            // one, gets its owner.
            _weapon.MeleeCharacter = this;
            _weapon.Character = _character;
        }

        /// <summary>
        /// 設定乞丐武士武器
        /// </summary>
        /// <param name="item"></param>
        public void Setup(WeaponReferenceItem item)
        {
            // 清空舊武器
            foreach (Transform trans in _weaponTransform.transform)
            {
                // Destroy takes effect at the end of the frame; the new weapon and effect are read
                // from their own instances below, not from the parents' children.
                Destroy(trans.gameObject);
            }
            foreach (Transform trans in _attackEffectPoint.transform)
            {
                Destroy(trans.gameObject);
            }
            // Passing false keeps the prefab's local pose relative to the spawn point instead of
            // its world pose.
            GameObject weaponObj = Instantiate(item.WeaponLauncherPrefab, _weaponTransform.transform, false);
            _weapon = weaponObj.GetComponent<MeleeWeapon>();
            GameObject fireVFX = Instantiate(item.FireVFX, _attackEffectPoint, false);
            _slashEffect = fireVFX.GetComponent<ParticleSystem>();
        }

        private void CharacterDieHandler()
        {
            if (CanCastTrap())
            {
                // Integer Random.Range excludes its upper bound, so the index runs from 0 to
                // Length - 1.
                int random = Random.Range(0, _trapPrefabs.Length);
                Instantiate(_trapPrefabs[random], transform.position, Quaternion.identity);
            }
        }

        private void CharacterAnimationEndHandler()
        {
            _attackCount = 0;
        }

        private void CharacterAttackHandler()
        {
            _attackCount++;
            // Only the first attack event of an animation plays the slash effect: with three
            // events in one swing, the effect plays once while the weapon attacks three times.
            if (_attackCount == 1 && _slashEffect != null)
            {
                _slashEffect.Play();
            }
            // The counter and the effect still advance without a target; only the weapon attack is
            // skipped.
            if (_npcCharacter.CurrentTarget == null)
            {
                return;
            }
            // 產生攻擊
            Vector3 direction = Vector3Extensions.DirectionIgnoreUpAxis(_npcCharacter.CurrentTarget.position, transform.position);
            _weapon.Attack(direction);
        }

        /// <summary>
        /// 設置初始衝刺時間
        /// </summary>
        /// <param name="time"></param>
        public void SetInitialAssaultTime(float time)
        {
            CurrentAssaultTime = time;
        }

        /// <summary>
        /// 是否可以佈置陷阱
        /// </summary>
        /// <returns></returns>
        private bool CanCastTrap()
        {
            // Checked first so an empty prefab array never reaches Random.Range.
            if (_trapPrefabs.Length == 0)
            {
                return false;
            }
            // The float roll lies between 0 and 1 inclusive, so a rate of 1 always casts and a
            // rate of 0.5 casts about half the time.
            return Random.Range(0f, 1f) <= _castRate;
        }

        public void Attack1()
        {
            // Level 2 triggers the second attack animation; any level outside 1 to 3 triggers
            // nothing.
            switch (_attackLevel)
            {
                default:
                    break;
                case 1:
                    _character.Animation.TriggerAttack1();
                    break;
                case 2:
                    _character.Animation.TriggerAttack2();
                    break;
                case 3:
                    _character.Animation.TriggerAttack3();
                    break;
            }
        }
    }
}
