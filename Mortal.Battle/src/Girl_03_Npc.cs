/*
 * Drives one NPC that picks among three moves, move attack, kick and jump, by weighted chance. The
 * state machine and transition classes read its tuning values and call Attack1, Kick and Jump.
 * Those methods only start animations; animation events then call back here to swing the weapon
 * and to open and close the attack-move window reported by IsAttackMoving and CurrentMoveDuration.
 * It can also swap in a weapon from reference data, and can turn off blocking collisions with
 * other entities for the duration of a move.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// 女角03 NPC 行為腳本
    /// </summary>
    public class Girl_03_Npc : MonoBehaviour, IAttackCharacter, IMeleeCharacter
    {
        [Header("武器")]
        [SerializeField][Label("武器參考資料(可不設定)")] private WeaponReferenceData _weaponReferenceData;
        [SerializeField][Label("武器生成點")] private Transform _weaponTransform;
        [SerializeField][Label("武器")] private MeleeWeapon _weapon;
        [SerializeField][Label("揮動特效生成點")] private Transform _attackEffectPoint;
        [SerializeField][Label("揮動特效")] private ParticleSystem _slashEffect;

        [Header("動畫事件")]
        [SerializeField] private Girl_03_NpcAnimationEvent _characterAnimationEvent;

        [Header("移動攻擊")]
        [SerializeField]
        [Label("攻擊半徑(自身為中心)")]
        private float _attackRadius = 1.5f;
        [SerializeField]
        [Label("出招距離")]
        private float _moveAttackTriggerDistance = 3f;
        [SerializeField]
        [Label("位移速度加成")]
        private float _moveAttackSpeed = 1f;

        [Header("飛踢")]
        [SerializeField]
        [Label("出招距離")]
        private float _kickTriggerDistance = 5f;
        [SerializeField]
        [Label("飛踢距離")]
        private float _kickDistance = 5f;
        [SerializeField]
        [Label("飛踢速度加成")]
        private float _kickSpeed = 2f;
        [SerializeField]
        [Label("飛踢判定半徑")]
        private float _kickRadius = 1f;
        [SerializeField]
        [Label("飛踢傷害倍率")]
        private float _kickDamageRate = 1f;

        [Header("跳躍")]
        [SerializeField]
        [Label("落點最小距離")]
        [MinValue(0)]
        private float _jumpMinDistance = 1f;
        [SerializeField]
        [Label("落點最大距離(半徑)")]
        [MinValue(0)]
        private float _jumpMaxDistance = 4f;
        [SerializeField]
        [Label("滯空時間備用值(秒)")]
        [Tooltip("平常由動畫事件 CharacterMoveStart 到 CharacterMoveEnd 自動計算，動畫上找不到 CharacterMoveEnd 時才使用此值")]
        [MinValue(0.01f)]
        private float _jumpAirTime = 0.5f;

        [Header("招式權重")]
        [SerializeField]
        [Label("移動攻擊")]
        [MinValue(0)]
        private float _moveAttackWeight = 5f;
        [SerializeField]
        [Label("飛踢")]
        [MinValue(0)]
        private float _kickWeight = 3f;
        [SerializeField]
        [Label("跳躍")]
        [MinValue(0)]
        private float _jumpWeight = 2f;

        private Character _character;
        private NpcCharacter _npcCharacter;
        private Collider _selfCollider;

        private readonly List<Collider> _ignoredColliders = new List<Collider>();

        /// <summary>
        /// -1 until the first CharacterMoveStart event arrives.
        /// </summary>
        public float CurrentMoveDuration { get; private set; } = -1f;
        public float AttackRadius => _attackRadius;
        public float AttackRangeAngle => 180f;
        public float MoveAttackTriggerDistance => _moveAttackTriggerDistance;
        public float MoveAttackSpeed => _moveAttackSpeed;
        public float KickTriggerDistance => _kickTriggerDistance;
        public float KickDistance => _kickDistance;
        public float KickSpeed => _kickSpeed;
        public float JumpAirTimeFallback => _jumpAirTime;
        public bool IsAttackMoving { get; set; }
        public Girl_03_NpcActionType NextAction { get; private set; }

        private void Awake()
        {
            _character = GetComponent<Character>();
            _npcCharacter = GetComponent<NpcCharacter>();
            // CharacterController derives from Collider, so it is the collider used by the
            // collision ignoring below.
            _selfCollider = GetComponent<CharacterController>();

            _characterAnimationEvent.OnAttack1 += CharacterAttackHandler_1;
            _characterAnimationEvent.OnMoveStart += CharacterMoveStartHandler;
            _characterAnimationEvent.OnMoveEnd += CharacterMoveEndHandler;
            // The animation's general end event also clears IsAttackMoving, so the flag is reset
            // even when a clip lacks a CharacterMoveEnd event.
            _characterAnimationEvent.OnEnd += CharacterMoveEndHandler;
        }

        private void OnEnable()
        {
            // Setup runs before the wiring below, so a newly created weapon receives the character
            // references.
            if (_weaponReferenceData != null)
            {
                WeaponReferenceItem item = _weaponReferenceData.GetItem();
                Setup(item);
            }

            _weapon.MeleeCharacter = this;
            _weapon.Character = _character;
        }

        /// <summary>
        /// 設定武器
        /// </summary>
        public void Setup(WeaponReferenceItem item)
        {
            // Destroy is deferred to the end of the frame, so the old weapon and effect still
            // exist this frame but are no longer referenced.
            foreach (Transform child in _weaponTransform)
            {
                Destroy(child.gameObject);
            }

            foreach (Transform child in _attackEffectPoint)
            {
                Destroy(child.gameObject);
            }

            // Passing false keeps the prefab's local transform relative to the spawn point.
            GameObject newWeapon = Instantiate(item.WeaponLauncherPrefab, _weaponTransform.transform, false);
            _weapon = newWeapon.GetComponent<MeleeWeapon>();

            GameObject newFireVFX = Instantiate(item.FireVFX, _attackEffectPoint, false);
            _slashEffect = newFireVFX.GetComponent<ParticleSystem>();
        }

        /// <summary>
        /// 攻擊 1 邏輯
        /// </summary>
        private void CharacterAttackHandler_1()
        {
            if (_slashEffect != null)
            {
                _slashEffect.Play();
            }

            // Aims at the current target when there is one, otherwise swings toward world +X.
            Vector3 attackDir = _npcCharacter.CurrentTarget != null
                ? _npcCharacter.CurrentTarget.position.DirectionIgnoreUpAxis(transform.position)
                : Vector3.right;
            _weapon.Attack(attackDir);
        }

        private void CharacterMoveStartHandler(float duration)
        {
            CurrentMoveDuration = duration;
            IsAttackMoving = true;
        }

        private void CharacterMoveEndHandler()
        {
            IsAttackMoving = false;
        }

        public void Attack1()
        {
            _character.Animation.TriggerAttack1();
        }

        public void Kick()
        {
            _character.Animation.TriggerAttack2();
        }

        /// <summary>
        /// 飛踢命中判定（對圓形範圍進行一次性傷害判定）
        /// </summary>
        public void KickHit(ICollection<Entity> hitEntities)
        {
            // Hit entities are added to the caller's collection, which can be used to avoid
            // hitting the same entity twice.
            _weapon.AttackOnce(_kickRadius, _kickDamageRate, hitEntities);
        }

        public void Jump()
        {
            _character.Animation.TriggerAttack3();
        }

        /// <summary>
        /// 在 minDistance ~ maxDistance 半徑範圍內隨機取一個水平落點
        /// </summary>
        public Vector3 GetRandomJumpPoint()
        {
            // The point lies on the character's horizontal plane; its Y equals the current
            // position's.
            float angle = Random.Range(0f, Mathf.PI * 2f);
            // Min keeps the range valid if the minimum was set above the maximum. Example: min 1,
            // max 4, angle π/2 gives an offset of (0, 0, d) with d between 1 and 4.
            float distance = Random.Range(Mathf.Min(_jumpMinDistance, _jumpMaxDistance), _jumpMaxDistance);

            Vector3 offset = new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle)) * distance;
            return transform.position + offset;
        }

        /// <summary>
        /// 依權重隨機選下一個招式 
        /// </summary>
        public void SelectNextAction()
        {
            // Weights 5, 3, 2 give a total of 10; a roll below 5 is MoveAttack (50%), below 8 is
            // Kick (30%), and the rest is Jump (20%).
            float totalWeight = _moveAttackWeight + _kickWeight + _jumpWeight;
            // When all weights are zero, MoveAttack is chosen.
            if (totalWeight <= 0)
            {
                NextAction = Girl_03_NpcActionType.MoveAttack;
                return;
            }

            float random = Random.value * totalWeight;

            if (random < _moveAttackWeight)
            {
                NextAction = Girl_03_NpcActionType.MoveAttack;
                return;
            }

            if (random < _moveAttackWeight + _kickWeight)
            {
                NextAction = Girl_03_NpcActionType.Kick;
                return;
            }

            NextAction = Girl_03_NpcActionType.Jump;
        }

        /// <summary>
        /// 暫時關閉與場上所有角色本體碰撞，避免移動被阻擋時只能傷害判定
        /// </summary>
        public void IgnoreCharacterCollision()
        {
            // Restoring first clears any earlier list, so repeated calls do not stack entries.
            RestoreCharacterCollision();

            if (_selfCollider == null)
            {
                return;
            }

            foreach (Entity entity in EntityManager.Instance.AllEntities)
            {
                if (entity == null || entity.gameObject == gameObject)
                {
                    continue;
                }

                // Only colliders on the entity's own GameObject are checked, not colliders on its
                // children.
                Collider[] colliders = entity.GetComponents<Collider>();
                foreach (Collider targetCollider in colliders)
                {
                    // Trigger 是傷害判定，不是阻擋物；忽略阻擋碰撞才不會影響攻擊命中。
                    if (targetCollider.isTrigger)
                    {
                        continue;
                    }

                    // Each ignored pair is recorded so RestoreCharacterCollision can re-enable
                    // exactly those pairs.
                    Physics.IgnoreCollision(_selfCollider, targetCollider, true);
                    _ignoredColliders.Add(targetCollider);
                }
            }
        }

        /// <summary>
        /// 還原與場上角色本體的碰撞
        /// </summary>
        public void RestoreCharacterCollision()
        {
            if (_selfCollider != null)
            {
                foreach (Collider targetCollider in _ignoredColliders)
                {
                    // Colliders destroyed since they were ignored compare equal to null under
                    // Unity and are skipped.
                    if (targetCollider != null)
                    {
                        Physics.IgnoreCollision(_selfCollider, targetCollider, false);
                    }
                }
            }

            // The list is cleared even without a self collider, so stale entries never carry over.
            _ignoredColliders.Clear();
        }

        /// <summary>
        /// Draws each range in its own colour: attack radius red, move-attack trigger yellow, kick
        /// trigger cyan, jump band green.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, _attackRadius);
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(transform.position, _moveAttackTriggerDistance);
            Gizmos.color = Color.cyan;
            Gizmos.DrawWireSphere(transform.position, _kickTriggerDistance);
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(transform.position, _jumpMinDistance);
            Gizmos.DrawWireSphere(transform.position, _jumpMaxDistance);
        }
    }
}
