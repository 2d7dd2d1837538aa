/*
 * Drives a melee NPC that can fake its death and may drop a trap when it dies. When enabled, it
 * builds its weapon and slash effect from reference data if that data is set, then binds the
 * weapon to itself. Attack only starts one of three attack animations. The animation's events then
 * call back into this class: the attack event swings the weapon toward the current target, the end
 * event resets a per-animation hit counter, and the death event may spawn a random trap. The
 * attack radius, attack angle and fake-death threshold are exposed for the state transitions to
 * read.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// 丐幫戰士Npc
    /// </summary>
    public class BeggarWarriorNpc : MonoBehaviour, IAttackCharacter, IMeleeCharacter, IFakeDieCharacter
    {
        /// <summary>
        /// 武器參考資料
        /// </summary>
        [SerializeField] [Label("武器參考資料")] private WeaponReferenceData _weaponReferenceData;

        /// <summary>
        /// 武器生成點
        /// </summary>
        [SerializeField] [Label("武器生成點")] private Transform _weaponTransform;

        /// <summary>
        /// 武器
        /// </summary>
        [SerializeField] [Label("武器")] private MeleeWeapon _weapon;

        /// <summary>
        /// 揮動特效生成
        /// </summary>
        [SerializeField] [Label("揮動特效生成")] private Transform _attackEffectPoint;

        /// <summary>
        /// 揮動特效
        /// </summary>
        [SerializeField] [Label("揮動特效")] private ParticleSystem _slashEffect;

        /// <summary>
        /// A fraction of full health from 0 to 1. With 0.5, fake death can start once the current
        /// health fraction is 0.5 or lower.
        /// </summary>
        [Header("Warrior Setting")]
        /// <summary>
        /// 裝死血量百分比
        /// </summary>
        [SerializeField] [Label("裝死血量百分比")] [Min(0)] [MaxValue(1)] private float _fakeDieHealthPct = 0.5f;

        /// <summary>
        /// 目前衝刺時間
        /// </summary>
        public float CurrentAssaultTime { get; private set; }

        /// <summary>
        /// 攻擊等級
        /// </summary>
        [SerializeField] private int _attackLevel = 1;

        /// <summary>
        /// 攻擊範圍角度
        /// </summary>
        [Tooltip("攻擊範圍角度")] [SerializeField] private float _attackRangeAngle = 15;

        /// <summary>
        /// 攻擊半徑
        /// </summary>
        [Tooltip("攻擊半徑")] [SerializeField] private float _attackRadius = 1;

        /// <summary>
        /// 放置機率
        /// </summary>
        [Tooltip("放置機率")] [SerializeField] [Range(0f, 1f)] private float _castRate = .5f;

        /// <summary>
        /// 陷阱
        /// </summary>
        [Header("陷阱")]
        [SerializeField] private GameObject[] _trapPrefabs;

        /// <summary>
        /// 角色動畫事件
        /// </summary>
        [Header("特效")]
        [SerializeField] private CharacterAnimationEvent _characterAnimationEvent;

        /// <summary>
        /// 攻擊次數
        /// </summary>
        private int _attackCount;

        /// <summary>
        /// 角色
        /// </summary>
        private Character _character;

        /// <summary>
        /// Npc角色
        /// </summary>
        private NpcCharacter _npcCharacter;


        /// <summary>
        /// 攻擊半徑
        /// </summary>
        public float AttackRadius => _attackRadius;

        /// <summary>
        /// 攻擊範圍角度
        /// </summary>
        public float AttackRangeAngle => _attackRangeAngle;

        /// <summary>
        /// 假死血量百分比
        /// </summary>
        public float FakeDieHealthPct => _fakeDieHealthPct;

        /// <summary>
        /// 已觸發假死
        /// </summary>
        public bool AlreadyTriggerFakeDie { get; set; }


        /// <summary>
        /// The animation events are subscribed here, once per component lifetime. Their handlers
        /// rely on _character and _npcCharacter, which are cached just before.
        /// </summary>
        private void Awake()
        {
            _character = GetComponent<Character>();
            _npcCharacter = GetComponent<NpcCharacter>();
            // _characterAnimationEvent is used without a null check, so it must be assigned in the
            // inspector.
            _characterAnimationEvent.OnEnd += CharacterAnimationEndHandler;
            _characterAnimationEvent.OnAttack += CharacterAttackHandler;
            _characterAnimationEvent.OnDie += CharacterDieHandler;
        }

        /// <summary>
        /// Runs on every enable, so each re-enable with reference data rebuilds the weapon and
        /// effect from a fresh GetItem result.
        /// </summary>
        private void OnEnable()
        {
            if (_weaponReferenceData != null)
            {
                WeaponReferenceItem item = _weaponReferenceData.GetItem();
                Setup(item);
            }

            // The binding comes after Setup so that a newly created weapon also gets this NPC as
            // owner. Without reference data, the serialized _weapon must already be set.
            _weapon.MeleeCharacter = this;
            _weapon.Character = _character;
        }

        /// <summary>
        /// 安裝武器
        /// </summary>
        /// <param name="item">武器參考數據</param>
        public void Setup(WeaponReferenceItem item)
        {
            // Clearing both spawn points first keeps repeated Setup calls from stacking weapons or
            // effects. Unity's Destroy is deferred, so the old children still exist until the end
            // of the frame.
            foreach (Transform child in _weaponTransform.transform) Destroy(child.gameObject);
            foreach (Transform child in _attackEffectPoint.transform) Destroy(child.gameObject);

            GameObject weapon = Instantiate(item.WeaponLauncherPrefab, _weaponTransform.transform, false);
            // The prefab needs a MeleeWeapon on its root. GetComponent returns null otherwise.
            _weapon = weapon.GetComponent<MeleeWeapon>();

            GameObject slashEffect = Instantiate(item.FireVFX, _attackEffectPoint, false);
            _slashEffect = slashEffect.GetComponent<ParticleSystem>();
        }


        /// <summary>
        /// 角色死亡處理
        /// </summary>
        private void CharacterDieHandler()
        {
            // The trap spawns at the NPC's position with no rotation, and only when CanCastTrap's
            // roll succeeds.
            if (CanCastTrap())
            {
                // Unity's integer Random.Range excludes the maximum, so index is in 0..Length-1.
                // With 3 prefabs it is 0, 1 or 2.
                int index = Random.Range(0, _trapPrefabs.Length);
                Instantiate(_trapPrefabs[index], transform.position, Quaternion.identity);
            }
        }

        /// <summary>
        /// 角色動畫結束處理
        /// </summary>
        private void CharacterAnimationEndHandler()
        {
            // Resetting at each animation end lets the next animation's first attack event play
            // the slash effect again.
            _attackCount = 0;
        }

        /// <summary>
        /// 角色攻擊處理
        /// </summary>
        private void CharacterAttackHandler()
        {
            _attackCount++;
            // If one animation raises the attack event three times, the count goes 1, 2, 3, and
            // the effect plays only on the first.
            if (_attackCount == 1 && _slashEffect != null) _slashEffect.Play();

            // The counter and slash effect still run without a target. Only the weapon swing is
            // skipped.
            if (_npcCharacter.CurrentTarget == null) return;
            Vector3 attackDirection = _npcCharacter.CurrentTarget.position.DirectionIgnoreUpAxis(transform.position);
            _weapon.Attack(attackDirection);
        }


        /// <summary>
        /// 提供外部獨立設定起始衝刺時間用
        /// </summary>
        /// <param name="time"></param>
        public void SetInitialAssaultTime(float time)
        {
            // This is the only writer of CurrentAssaultTime, and this class never reads it.
            CurrentAssaultTime = time;
        }

        /// <summary>
        /// 編輯器選擇顯示
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            // Draws the attack radius in the editor when the object is selected.
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, _attackRadius);
        }

        /// <summary>
        /// 可放置陷阱
        /// </summary>
        /// <returns>有陷阱並且機率成立回傳true</returns>
        private bool CanCastTrap()
        {
            if (_trapPrefabs.Length == 0) return false;
            // Unity's float Random.Range includes both ends. With _castRate 0.5, about half of
            // deaths spawn a trap. With 1, every death does. An empty array returns false before
            // any roll.
            return Random.Range(0f, 1f) <= _castRate;
        }

        /// <summary>
        /// 攻擊
        /// </summary>
        public void Attack()
        {
            // Only the animation starts here. Damage comes later through the attack event. Any
            // _attackLevel other than 1, 2 or 3 does nothing.
            switch (_attackLevel)
            {
                default: return;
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
