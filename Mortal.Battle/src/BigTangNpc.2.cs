/*
 * Controls an NPC with two attacks: a close hit started by Attack and a jump shockwave started by
 * Jump. Each attack only starts an animation. The animation's events then call the matching
 * handler, which finds victims with Physics.OverlapSphere, deals Damage reduced by each victim's
 * defence, spawns a mirrored hit effect and plays a sound. ActionProcessing, StartJump and
 * ActionRandomValue are state shared with the states and transitions: the states set
 * ActionProcessing, the animation-end event clears it, and the action state rolls
 * ActionRandomValue to choose between the two attacks.
 */
using System;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// 大唐Npc
    /// </summary>
    public class BigTangNpc : MonoBehaviour, IAttackCharacter
    {
        /// <summary>
        /// The attack angle is compared with the angle between a victim's direction and the left or
        /// right axis on the target's side.
        /// </summary>
        [Header("設定")]
        /// <summary>
        /// 攻擊範圍角度
        /// </summary>
        [Tooltip("攻擊範圍角度")] [SerializeField] private float _attackRangeAngle = 15;

        /// <summary>
        /// 攻擊傷害
        /// </summary>
        [SerializeField] [Label("攻擊傷害")] private int _damage = 10;

        /// <summary>
        /// 攻擊碰撞
        /// </summary>
        [SerializeField] [Label("一般攻擊碰撞")] private LayerMask _attackLayerMask;

        /// <summary>
        /// 震波碰撞
        /// </summary>
        [SerializeField] [Label("震擊碰撞")] private LayerMask _shockwaveLayerMask;

        /// <summary>
        /// 攻擊半徑
        /// </summary>
        [SerializeField] [Label("攻擊半徑")] private float _attackRadius = 1;

        /// <summary>
        /// 震波半徑
        /// </summary>
        [SerializeField] [Label("震波半徑")] private float _jumpRadius = 2;

        /// <summary>
        /// 跳躍最大距離
        /// </summary>
        [SerializeField] [Label("跳躍點最大距離")] private float _maxJumpDistance = 2;

        /// <summary>
        /// 攻擊力量
        /// </summary>
        [SerializeField] [Label("擊退力量")] private float _attackForce = 30;

        /// <summary>
        /// 近戰使用動作機率
        /// </summary>
        [MinValue(0), MaxValue(1)] [Label("近戰動作機率")]
        private float _useActionRate_1 = 0.7f;

        /// <summary>
        /// The useActionRate_1 value above splits ActionRandomValue: rolls at or below it choose
        /// the close hit, rolls above it choose the jump. With 0.7, about 70% of rolls choose the
        /// close hit.
        /// </summary>
        [Header("攻擊特效")]
        /// <summary>
        /// 一般攻擊特效
        /// </summary>
        [SerializeField] [Label("一般攻擊")] private ParticleSystem _attackVFX;

        /// <summary>
        /// 震波攻擊特效
        /// </summary>
        [SerializeField] [Label("震波攻擊")] private ParticleSystem _groundVFX;

        /// <summary>
        /// 等待行為隨機值
        /// </summary>
        public float ActionRandomValue { get; private set; }

        /// <summary>
        /// 使用動作機率一
        /// </summary>
        public float UseActionRate1 => _useActionRate_1;

        /// <summary>
        /// 攻擊半徑
        /// </summary>
        public float AttackRadius => _attackRadius;

        /// <summary>
        /// 攻擊範圍角度
        /// </summary>
        public float AttackRangeAngle => _attackRangeAngle;

        /// <summary>
        /// 最大跳躍距離
        /// </summary>
        public float MaxJumpDistance => _maxJumpDistance;

        /// <summary>
        /// 傷害值
        /// </summary>
        public int Damage
        {
            get
            {
                // The base damage is scaled by the attack multiplier and rounded up, then anything
                // at or below zero becomes 0. Example: 10 × 1.25 = 12.5 gives 13, and 10 × 0.05 =
                // 0.5 gives 1.
                int value = Mathf.CeilToInt(_damage * _character.AttackMultiplier.Rate);
                return value <= 0 ? 0 : value;
            }
        }

        [Header("打擊特效")]
        /// <summary>
        /// 一般攻擊打擊特效
        /// </summary>
        [SerializeField] [Label("一般攻擊")] private GameObject _hitEffectPrefab;

        /// <summary>
        /// 震波攻擊打擊特效
        /// </summary>
        [SerializeField] [Label("震破打擊")] private GameObject _hit2EffectPrefab;

        /// <summary>
        /// _attackSound_1 plays for close-hit victims and _attackSound_2 for shockwave victims,
        /// once per victim hit.
        /// </summary>
        [Header("聲音")]
        /// <summary>
        /// 攻擊下聲音
        /// </summary>
        [SerializeField] private SoundData _attackSound_1;

        /// <summary>
        /// 攻擊騰空
        /// </summary>
        [SerializeField] private SoundData _attackSound_2;

        /// <summary>
        /// 角色動畫事件
        /// </summary>
        [SerializeField] private BigTangNpcAnimationEvent _characterAnimationEvent;

        /// <summary>
        /// 角色
        /// </summary>
        private Character _character;

        /// <summary>
        /// 開始跳躍
        /// </summary>
        public bool StartJump { get; set; }

        /// <summary>
        /// 正在處理行為
        /// </summary>
        public bool ActionProcessing { get; set; }

        /// <summary>
        /// Npc角色
        /// </summary>
        private NpcCharacter _npcCharacter;


        /// <summary>
        /// 編輯器選擇顯示
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            // Red shows the close-attack radius and blue shows the maximum jump distance.
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, _attackRadius);

            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(transform.position, _maxJumpDistance);
        }

        /// <summary>
        /// Caches sibling components and subscribes the four animation events.
        /// _characterAnimationEvent must be assigned in the inspector.
        /// </summary>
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
        /// 攻撃
        /// </summary>
        public void Attack()
        {
            _character.Animation.TriggerAttack1();
        }

        /// <summary>
        /// 跳躍
        /// </summary>
        public void Jump()
        {
            // Starts only the jump animation. BigTangNpcJumpState moves the body, and the
            // shockwave damage arrives with the second attack event.
            _character.Animation.TriggerAttack2();
        }

        /// <summary>
        /// 設定行為隨機值
        /// </summary>
        public void SetActionRandomValue()
        {
            // Qualified as UnityEngine.Random because System is also imported. The result is in
            // 0..1 inclusive.
            ActionRandomValue = UnityEngine.Random.value;
        }

        /// <summary>
        /// 角色死亡
        /// </summary>
        private void CharacterDieHandler()
        {
        }

        /// <summary>
        /// 角色攻擊二處理(跳躍)
        /// </summary>
        private void CharacterAttack2Handler()
        {
            // The ground effect plays whether or not anything is in range, and the shockwave needs
            // no current target.
            _groundVFX.Play();

            // Uses _jumpRadius, not _maxJumpDistance. Unlike the close hit, there is no angle or
            // CheckAttackableEntity test, so every entity on the shockwave layers within the
            // radius is hit.
            Collider[] colliders =
                Physics.OverlapSphere(transform.position, _jumpRadius, _shockwaveLayerMask);

            foreach (Collider collider in colliders)
            {
                // Skips the NPC's own entity, which can sit on the same layers.
                if (collider.TryGetComponent(out Entity entity) && entity != _character.Entity)
                {
                    // This single direction drives both the knockback and the mirroring of the hit
                    // effect.
                    Vector3 direction = Vector3.Normalize(entity.transform.position - transform.position);
                    var character = entity.GetComponent<Character>();
                    WeaponDamageResult result = WeaponUtils.GetDamage(Damage, 0, character.DefenceRate);
                    character.TakeDamage(result.Damage, result.IsCriticalHit);
                    character.AddImpact(direction, _attackForce);
                    var hitPoint = character.EffectPoint.position;
                    GameObject hit2Effect = EffectManager.Instance.CreateVFX(_hit2EffectPrefab, hitPoint);
                    hit2Effect.SetActive(true);
                    ParticleSystem ps = hit2Effect.GetComponent<ParticleSystem>();
                    // A victim to the right (x > 0) gets scale.x = -1, otherwise +1. This
                    // overwrites the prefab's x scale with a magnitude of 1.
                    float xDirection = direction.x > 0 ? -1 : 1;
                    var scale = ps.transform.localScale;
                    scale.x = 1 * xDirection;
                    ps.transform.localScale = scale;
                    ps.Play();
                    // Instance?. skips the sound when no SoundManager exists.
                    SoundManager.Instance?.PlaySound(_attackSound_2.Key);
                }
            }
        }

        /// <summary>
        /// 角色攻擊處理
        /// </summary>
        private void CharacterAttackHandler()
        {
            // Without a target, the close hit plays no effect and deals no damage.
            if (_npcCharacter.CurrentTarget == null)
            {
                return;
            }

            Vector3 origin = transform.position;
            Vector3 direction =
                _npcCharacter.CurrentTarget.position.DirectionIgnoreUpAxis(transform.position);

            // The attack cone is centred on the horizontal axis toward the target's side, not on
            // the transform's forward direction.
            Vector3 relative = direction.x < 0 ? Vector3.left : Vector3.right;
            _attackVFX.Play();

            Collider[] colliders =
                Physics.OverlapSphere(origin, _attackRadius, _attackLayerMask);

            foreach (Collider collider in colliders)
            {
                var component = (Component)collider;
                // entity may be null here. The condition below tests it before use.
                var entity = component.GetComponent<Entity>();
                Vector3 targetDirection = Vector3.Normalize(component.transform.position - transform.position);
                float angle = targetDirection.GetAngle(relative);
                // A collider counts only if it has an entity, is not this NPC, is attackable by
                // this NPC and lies within the angle. Anything inside the radius but outside the
                // cone is skipped.
                if (entity != null && entity != _character.Entity && _character.Entity.CheckAttackableEntity(entity) &&
                    angle <= _attackRangeAngle)
                {
                    var character = entity.GetComponent<Character>();
                    WeaponDamageResult result = WeaponUtils.GetDamage(Damage, 0, character.DefenceRate);
                    character.TakeDamage(result.Damage, result.IsCriticalHit);
                    var hitPoint = character.EffectPoint.position;
                    GameObject hitEffect = EffectManager.Instance.CreateVFX(_hitEffectPrefab, hitPoint);
                    hitEffect.SetActive(true);
                    ParticleSystem ps = hitEffect.GetComponent<ParticleSystem>();
                    // Mirrored the same way as the shockwave effect, but based on each victim's
                    // own direction.
                    float xDirection = targetDirection.x > 0 ? -1 : 1;
                    var scale = ps.transform.localScale;
                    scale.x = 1 * xDirection;
                    ps.transform.localScale = scale;
                    ps.Play();
                    SoundManager.Instance?.PlaySound(_attackSound_1.Key);
                    // The blood effect is placed at the victim's transform position, while the hit
                    // effect uses its EffectPoint.
                    EffectManager.Instance.CreateVFX(EffectManager.Instance.BloodEffect, character.transform.position)
                        .SetActive(true);
                }
            }
        }

        /// <summary>
        /// 角色動畫結束處理
        /// </summary>
        private void CharacterAnimationEndHandler()
        {
            // Clearing this flag is what makes BigTangNpcStateTransition.FinishAction return true,
            // letting the attack and jump states hand back to the action state.
            ActionProcessing = false;
        }
    }
}
