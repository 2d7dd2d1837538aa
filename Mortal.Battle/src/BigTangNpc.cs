/*
 * Implements a boss NPC's two attacks and the values its state logic reads. Awake subscribes to
 * BigTangNpcAnimationEvent: the first attack event runs a frontal melee sweep, the second runs a
 * shockwave around the NPC, and the end event clears ActionProcessing. Attack1 and Jump only
 * trigger animations, so damage lands when the animation raises its events. Both attacks find
 * victims with OverlapSphere, scale damage by the character's AttackMultiplier, spawn a hit effect
 * mirrored by the victim's side and play a sound. StartJump, ActionProcessing and the random roll
 * are set by callers.
 */
using UnityEngine;
using Mortal.Core;
using NaughtyAttributes;

namespace Mortal.Battle
{
    /// <summary>
    /// 大唐狀態機
    /// </summary>
    public class BigTangNpc : MonoBehaviour, IAttackCharacter
    {
        /// <summary>
        /// 產生一次跳躍點向地面衝擊, 之後才可以開始攻擊
        /// </summary>
        public bool StartJump { get; set; }

        /// <summary>
        /// 是否正在執行攻擊動作
        /// </summary>
        public bool ActionProcessing { get; set; }

        /// <summary>
        /// 動作隨機判斷討數
        /// </summary>
        public float ActionRandomValue { get; private set; }

        /// <summary>
        /// Exposes the melee chance; nothing in this class compares it with ActionRandomValue.
        /// </summary>
        public float UseActionRate1
        {
            get
            {
                return _useActionRate_1;
            }
        }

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

        /// <summary>
        /// 大唐的跳躍點最大距離
        /// </summary>
        public float MaxJumpDistance
        {
            get
            {
                return _maxJumpDistance;
            }
        }

        /// <summary>
        /// 傷害值，不會小於 0
        /// </summary>
        public int Damage
        {
            get
            {
                // Rounded up, then floored at zero: a base of 10 with a rate of 1.25 gives
                // CeilToInt(12.5) = 13, and a negative rate gives 0.
                int damage = Mathf.CeilToInt(_damage * _character.AttackMultiplier.Rate);
                return damage <= 0 ? 0 : damage;
            }
        }

        /// <summary>
        /// 一般攻擊特效
        /// </summary>
        [Header("攻擊特效")]
        [SerializeField]
        [Label("一般攻擊")]
        private ParticleSystem _attackVFX;

        /// <summary>
        /// Played on every shockwave event before any hits are checked.
        /// </summary>
        [SerializeField]
        [Label("震波攻擊")]
        private ParticleSystem _groundVFX;

        [Header("打擊特效")]
        [SerializeField]
        [Label("一般攻擊")]
        private GameObject _hitEffectPrefab;

        /// <summary>
        /// Spawned once for each victim of the shockwave.
        /// </summary>
        [SerializeField]
        [Label("震破打擊")]
        private GameObject _hit2EffectPrefab;

        /// <summary>
        /// 攻擊範圍角度
        /// </summary>
        [SerializeField]
        [Header("設定")]
        [Tooltip("攻擊範圍角度")]
        private float _attackRangeAngle = 15;

        /// <summary>
        /// 大唐產生的傷害
        /// </summary>
        [SerializeField]
        [Label("攻擊傷害")]
        private int _damage = 10;

        /// <summary>
        /// 近戰攻擊碰撞
        /// </summary>
        [SerializeField]
        [Label("一般攻擊碰撞")]
        private LayerMask _attackLayerMask = 0;

        /// <summary>
        /// 震波碰撞
        /// </summary>
        [SerializeField]
        [Label("震擊碰撞")]
        private LayerMask _shockwaveLayerMask = 0;

        /// <summary>
        /// 攻擊範圍半徑
        /// </summary>
        [SerializeField]
        [Label("攻擊半徑")]
        private float _attackRadius = 1;

        /// <summary>
        /// 跳躍範圍半徑
        /// </summary>
        [SerializeField]
        [Label("震波半徑")]
        private float _jumpRadius = 2f;

        /// <summary>
        /// 大唐的跳躍點最大距離, 超過這個距離則只會在這個距離的邊界生成
        /// </summary>
        [SerializeField]
        [Label("跳躍點最大距離")]
        private float _maxJumpDistance = 2;

        /// <summary>
        /// 打中玩家時的擊飛力量
        /// </summary>
        [SerializeField]
        [Label("擊退力量")]
        private float _attackForce = 30;

        /// <summary>
        /// 近戰攻擊機率
        /// </summary>
        [MinValue(0)]
        [MaxValue(1)]
        [Label("近戰動作機率")]
        private float _useActionRate_1 = 0.7f;

        /// <summary>
        /// 打擊聲
        /// </summary>
        [Header("聲音")]
        [SerializeField]
        private SoundData _attackSound_1;

        /// <summary>
        /// 大地衝擊聲
        /// </summary>
        [SerializeField]
        private SoundData _attackSound_2;

        /// <summary>
        /// Source of both attack events; it must be assigned, because Awake subscribes without a
        /// null check.
        /// </summary>
        [SerializeField]
        private BigTangNpcAnimationEvent _characterAnimationEvent;

        private Character _character;
        private NpcCharacter _npcCharacter;

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, _attackRadius);

            Vector3 pos = transform.position;

            Gizmos.color = Color.blue;
            // The blue sphere shows the maximum jump distance, not the _jumpRadius the shockwave
            // uses.
            Gizmos.DrawWireSphere(transform.position, _maxJumpDistance);
        }

        private void Awake()
        {
            _character = GetComponent<Character>();
            _npcCharacter = GetComponent<NpcCharacter>();
            _characterAnimationEvent.OnEnd += CharacterAnimationEndHandler;
            _characterAnimationEvent.OnAttack1 += CharacterAttackHandler;
            _characterAnimationEvent.OnAttack2 += CharacterAttack2Handler;
            _characterAnimationEvent.OnDie += CharacterDieHandler;
        }

        /// <summary>
        /// 執行一般攻擊動作
        /// </summary>
        public void Attack1()
        {
            _character.Animation.TriggerAttack1();
        }

        /// <summary>
        /// 執行跳躍動作
        /// </summary>
        public void Jump()
        {
            _character.Animation.TriggerAttack2();
        }

        /// <summary>
        /// 設定動作隨機值資料
        /// </summary>
        public void SetActionRandomValue()
        {
            // Random.value lies between 0 and 1 inclusive; the roll is kept until the next call,
            // so every read in between sees the same value.
            ActionRandomValue = Random.value;
        }

        private void CharacterDieHandler()
        {

        }

        private void CharacterAttack2Handler()
        {
            // The shockwave hits every Entity within _jumpRadius on the shockwave mask other than
            // the NPC itself, with no angle or attackability check, unlike the melee sweep.
            _groundVFX.Play();
            Collider[] colliders = Physics.OverlapSphere(transform.position, _jumpRadius, _shockwaveLayerMask);
            foreach (Collider collider in colliders)
            {
                if (collider.TryGetComponent(out Entity entity)
                    && entity != _character.Entity)
                {
                    // Unit vector from the NPC to the victim, used both as the knockback direction
                    // and to mirror the hit effect.
                    Vector3 distance = Vector3.Normalize(entity.transform.position - transform.position);
                    Character character = entity.GetComponent<Character>();
                    WeaponDamageResult result = WeaponUtils.GetDamage(Damage, 0, character.DefenceRate);
                    character.TakeDamage(result.Damage, result.IsCriticalHit);
                    character.AddImpact(distance, _attackForce);
                    Vector3 hitPoint = character.EffectPoint.position;
                    GameObject effect = EffectManager.Instance.CreateVFX(_hit2EffectPrefab, hitPoint);
                    effect.SetActive(true);
                    ParticleSystem particle = effect.GetComponent<ParticleSystem>();
                    // A victim to the right (x > 0) gives a scale x of -1 and one to the left
                    // gives 1, mirroring the effect by side.
                    float dir = distance.x > 0 ? -1 : 1;
                    var localScale = particle.transform.localScale;
                    localScale.x = 1 * dir;
                    particle.transform.localScale = localScale;
                    particle.Play();
                    // Plays once per victim, so hitting two entities plays the sound twice.
                    SoundManager.Instance?.PlaySound(_attackSound_2.Key);
                }
            }
        }

        private void CharacterAttackHandler()
        {
            // Without a target there is no facing, so the sweep is skipped together with its
            // effect.
            if (_npcCharacter.CurrentTarget == null)
            {
                return;
            }
            Vector3 position = transform.position;
            Vector3 targetDiraction = Vector3Extensions
                .DirectionIgnoreUpAxis(_npcCharacter.CurrentTarget.position, transform.position);
            // Facing snaps to left or right on x alone; a target with x exactly 0, straight along
            // z, counts as right.
            Vector3 dir = targetDiraction.x < 0 ? Vector3.left : Vector3.right;
            // 特效
            _attackVFX.Play();
            // 偵測
            Collider[] colliders = Physics.OverlapSphere(position, _attackRadius, _attackLayerMask);
            foreach (Collider collider in colliders)
            {
                Entity entity = collider.GetComponent<Entity>();
                Vector3 distance = Vector3.Normalize(collider.transform.position - transform.position);
                // The angle between the victim's direction and the facing is compared with
                // _attackRangeAngle below.
                float angle = distance.GetAngle(dir);
                // Unlike the shockwave, the sweep also needs CheckAttackableEntity to pass and the
                // angle limit to hold.
                if (entity != null && entity != _character.Entity && _character.Entity.CheckAttackableEntity(entity) && angle <= _attackRangeAngle)
                {
                    Character character = entity.GetComponent<Character>();
                    WeaponDamageResult result = WeaponUtils.GetDamage(Damage, 0, character.DefenceRate);
                    character.TakeDamage(result.Damage, result.IsCriticalHit);
                    // 打擊特效
                    Vector3 hitPoint = character.EffectPoint.position;
                    GameObject effect = EffectManager.Instance.CreateVFX(_hitEffectPrefab, hitPoint);
                    effect.SetActive(true);
                    ParticleSystem particle = effect.GetComponent<ParticleSystem>();
                    float dirX = distance.x > 0 ? -1 : 1;
                    var localScale = particle.transform.localScale;
                    localScale.x = 1 * dirX;
                    particle.transform.localScale = localScale;
                    particle.Play();
                    SoundManager.Instance?.PlaySound(_attackSound_1.Key);
                    // A blood effect is spawned at the victim's root, in addition to the hit
                    // effect at its EffectPoint.
                    GameObject bloodEffect = EffectManager.Instance.CreateVFX(EffectManager.Instance.BloodEffect, character.transform.position);
                    bloodEffect.SetActive(true);
                }
            }
        }

        private void CharacterAnimationEndHandler()
        {
            // Cleared only by the animation end event, so a flag set by a caller when the attack
            // starts stays true for the whole animation.
            ActionProcessing = false;
        }
    }
}
