/*
 * Drives a melee boss with two attacks: a short strike limited to a narrow cone toward its current
 * target, and a fan throw that hits everything inside a capsule. The state machine calls Attack or
 * Attack2 only to start an animation. The clip then raises OnAttack1 or OnAttack2 on the
 * serialized animation event component, and the handlers here run the physics overlap, apply
 * damage and spawn hit, blood and sound effects. SetActionRandomValue stores the roll that
 * BossNpc_03_StateTransition compares with UseActionRate1 to choose between the two moves.
 */
using Mortal.Core;
using UnityEngine;
using NaughtyAttributes;
   
namespace Mortal.Battle
{
    /// <summary>
    ///  NPC名: 飛扇老頭
    /// </summary>
    public class BossNpc_03 : MonoBehaviour, IAttackCharacter, IMeleeCharacter
    {
        #region 設定欄位

        /// <summary>
        /// Tuning values read by the attack handlers and, through the public properties below, by
        /// BossNpc_03_StateTransition. _useActionRate_1 is kept within 0..1 in the inspector
        /// because it is compared against a Random.value roll.
        /// </summary>
        [Header("設定")]
        
        /// <summary>
        /// 攻擊範圍角度
        /// </summary>
        [SerializeField, Label("攻擊範圍角度")]
        private float _attackRangeAngle = 15f;

        /// <summary>
        /// 攻擊傷害
        /// </summary>
        [SerializeField, Label("攻擊傷害")]
        private int _damage = 10;

        /// <summary>
        /// 絕招(飛扇)傷害
        /// </summary>
        [SerializeField, Label("絕招傷害")]
        private int _damage_2 = 80;
        
        /// <summary>
        /// 攻擊層遮罩
        /// </summary>
        [SerializeField, Label("一般攻擊碰撞")]
        private LayerMask _attackLayerMask;
        
        /// <summary>
        /// 攻擊半徑
        /// </summary>
        [SerializeField, Label("攻擊半徑")]
        private float _attackRadius = 1;

        /// <summary>
        /// 飛扇攻擊方向
        /// </summary>
        [SerializeField, Label("飛扇攻擊方向")]
        private Vector3 _flyFanDirection = Vector3.zero;

        /// <summary>
        /// 飛扇攻擊半徑
        /// </summary>
        [SerializeField, Label("飛扇攻擊半徑")]
        private float _flyFanRadius = 1;
        
        /// <summary>
        /// 飛扇攻擊範圍
        /// </summary>
        [SerializeField, Label("飛扇攻擊距離")]
        private float _flyFanDistance = 1;
        
        /// <summary>
        /// 飛扇發射點
        /// </summary>
        [SerializeField, Label("飛扇發射位置")]
        private Transform _flyFanPoint;
        
        /// <summary>
        /// 閃爍顏色
        /// </summary>
        [SerializeField, Label("閃爍顏色")]
        private Color _flashColor = Color.white;

        /// <summary>
        /// 使用近戰動作機率
        /// </summary>
        [SerializeField, MinValue(0), MaxValue(1), Label("近戰動作機率")]
        private float _useActionRate_1 = 0.8f;

        #endregion
       
        #region 特效欄位
        
        /// <summary>
        /// Particle systems on the boss itself, played in place when an attack event fires.
        /// _attackVFX starts on every strike event and _flyFanAttackVFX on every fan event, even
        /// when nothing is hit.
        /// </summary>
        [Header("攻擊特效")]
        
        /// <summary>
        /// 一般攻擊
        /// </summary>
        [SerializeField, Label("一般攻擊")]
        private ParticleSystem _attackVFX;
        
        /// <summary>
        /// 煙塵
        /// </summary>
        [SerializeField, Label("煙塵")]
        private ParticleSystem _dustVFX;
        
        /// <summary>
        /// 飛扇攻擊
        /// </summary>
        [SerializeField, Label("飛扇攻擊")]
        private ParticleSystem _flyFanAttackVFX;

        /// <summary>
        /// Prefabs spawned through EffectManager at each damaged target's EffectPoint. Each must
        /// have a ParticleSystem on its root object, because the handlers fetch it with
        /// GetComponent and play it without a null check.
        /// </summary>
        [Header("打擊特效")]
        
        /// <summary>
        /// 一般攻擊
        /// </summary>
        [SerializeField, Label("一般攻擊")]
        private GameObject _hitEffectPrefab;
        
        /// <summary>
        /// 飛扇攻擊
        /// </summary>
        [SerializeField, Label("飛扇攻擊")]
        private GameObject _flyFanHitEffectPrefab;

        #endregion

        #region 聲音欄位
        
        /// <summary>
        /// Played once per damaged target by both handlers, so a hit on three targets plays it
        /// three times. Nothing plays when SoundManager has no instance.
        /// </summary>
        [Header("聲音")]
        
        /// <summary>
        /// 攻擊音效-1
        /// </summary>
        [SerializeField]
        private SoundData _attackSound_1;

        #endregion

        #region 動畫事件欄位

        /// <summary>
        /// Must be assigned in the inspector. Awake subscribes to its events directly, and the
        /// damage handlers run only when the animation invokes those events.
        /// </summary>
        [SerializeField]
        private BossNpc_03_AnimationEvent _characterAnimationEvent;
        
        #endregion
        
        /// <summary>
        /// When set, Update logs the ActionProcessing flag every frame through LogMessage.
        /// </summary>
        [SerializeField]
        private bool _debug;
        
        /// <summary>
        /// Fetched in Awake from the same object. It supplies the attack multiplier, the Entity
        /// used to exclude the boss itself and to test attackability, and the Animation triggers.
        /// </summary>
        private Character _character;
        
        /// <summary>
        /// Same-object NpcCharacter whose CurrentTarget aims both attacks.
        /// </summary>
        private NpcCharacter _npcCharacter;
        
        private Vector3 _assaultSize = Vector3.zero;

        /// <summary>
        /// Read by BossNpc_03_StateTransition.ReachTarget, so the approach stops at the same radius
        /// the strike's OverlapSphere uses.
        /// </summary>
        public float AttackRadius => _attackRadius;

        /// <summary>
        /// Shared with ReachTarget, so movement and the strike apply the same cone limit.
        /// </summary>
        public float AttackRangeAngle => _attackRangeAngle;

        /// <summary>
        /// Last roll from SetActionRandomValue, in the 0..1 range of Random.value. It stays fixed
        /// until the next entry into the action state rerolls it.
        /// </summary>
        public float ActionRandomValue { get; private set; }
        
        /// <summary>
        /// Threshold for that roll: a roll at or below it chooses the approach-and-strike branch,
        /// and a roll above it chooses the fan branch.
        /// </summary>
        public float UseActionRate1 => _useActionRate_1;

        /// <summary>
        /// 傷害
        /// </summary>
        public int Damage
        {
            // Scales the base strike damage by the character's attack multiplier and rounds up.
            // With _damage 10 and a rate of 1.25, the product 12.5 becomes 13.
            get
            {
                var damage = Mathf.CeilToInt(_damage * _character.AttackMultiplier.Rate);

                // A zero or negative product, such as from a multiplier of 0 or below, is clamped
                // to 0.
                if (damage <= 0) return 0;
                
                return damage;
            }
        }
        
        /// <summary>
        /// 傷害
        /// </summary>
        public int Damage_2
        {
            // Applies the same rounding and clamping to the fan damage: 80 at a rate of 1.25 gives
            // 100, and a rate of 1.01 gives 80.8, which rounds up to 81.
            get
            {
                var damage = Mathf.CeilToInt(_damage_2 * _character.AttackMultiplier.Rate);

                if (damage <= 0) return 0;
                
                return damage;
            }
        }
        
        private void Awake()
        {
            // Both lookups expect Character and NpcCharacter on the same GameObject. The handlers
            // and the Damage getters dereference them without checks.
            _character = GetComponent<Character>();
            _npcCharacter = GetComponent<NpcCharacter>();
            // These subscriptions pair with the removals in OnDestroy, so the animation component
            // stops calling into this boss once it is destroyed.
            _characterAnimationEvent.OnAttack1 += CharacterAttackHandler;
            _characterAnimationEvent.OnAttack2 += CharacterAttack2Handler;
        }

        private void OnDestroy()
        {
            _characterAnimationEvent.OnAttack1 -= CharacterAttackHandler;
            _characterAnimationEvent.OnAttack2 -= CharacterAttack2Handler;
        }

        private void Update()
        {
            // Runs every frame. With _debug off, the string is still formatted but LogMessage
            // prints nothing.
            LogMessage($"ActionProcessing: {_npcCharacter.ActionProcessing}");
        }
        
        /// <summary>
        /// 角色攻擊-2
        /// </summary>
        private void CharacterAttack2Handler()
        {
            // Without a target there is no direction to aim, so the event is ignored and no effect
            // plays.
            if (_npcCharacter.CurrentTarget == null)
            {
                return;
            }
            
            var position = transform.position;
            // Horizontal direction from the boss to its target. The capsule below is laid along
            // it, so the fan flies toward the current target regardless of _flyFanDirection.
            var direction = _npcCharacter.CurrentTarget.position.DirectionIgnoreUpAxis(transform.position);

            var forward = direction.x < 0 ? Vector3.left : Vector3.right;
            
            // The throw effect plays before any hit test, so it shows even when the capsule finds
            // nothing.
            _flyFanAttackVFX.Play();
            
            var startPosition = _flyFanPoint.position;
            // The capsule spans from the launch point to _flyFanDistance along the aim direction,
            // with radius _flyFanRadius. Unlike the strike there is no angle test, so every
            // attackable entity along the line is hit.
            var endPosition = startPosition + direction * _flyFanDistance;
            foreach (var hit in Physics.OverlapCapsule(startPosition, endPosition, _flyFanRadius, _attackLayerMask))
            {
                // Skips colliders without an Entity, the boss's own Entity, and entities that
                // CheckAttackableEntity rejects.
                var target = hit.GetComponent<Entity>();
                // Direction from the boss to the hit collider; here it only decides how the hit
                // effect is mirrored.
                var attackDirection = Vector3.Normalize(hit.transform.position - transform.position);
                if (target != null && target != _character.Entity && _character.Entity.CheckAttackableEntity(target))
                {
                    // Assumes every attackable Entity also has a Character, whose DefenceRate and
                    // TakeDamage are used without a null check.
                    var damageTarget = target.GetComponent<Character>();

                    // Fan damage goes through WeaponUtils with Damage_2, a second argument of 0
                    // and the target's defence. The returned amount and critical flag are passed
                    // straight to TakeDamage.
                    var damageResult = WeaponUtils.GetDamage(Damage_2, 0f, damageTarget.DefenceRate);
                    
                    damageTarget.TakeDamage(damageResult.Damage, damageResult.IsCriticalHit);
                    
                    var hitPoint = damageTarget.EffectPoint.position;
                    
                    // The hit effect is spawned at the target's EffectPoint and activated before
                    // its ParticleSystem is looked up.
                    var effectObj =  EffectManager.Instance.CreateVFX(_flyFanHitEffectPrefab, hitPoint);
                    effectObj.SetActive(true);
                    
                    var vfx = effectObj.GetComponent<ParticleSystem>();

                    // Mirrors the effect to face back toward the boss: a target to the boss's
                    // right (positive x) gets scale.x -1, and any other gets 1. The prefab's own x
                    // scale magnitude is replaced by 1.
                    var x = attackDirection.x > 0 ? -1 : 1;
                    
                    var scale = vfx.transform.localScale;
                    scale.x = 1 * x;
                    vfx.transform.localScale = scale;
                    
                    vfx.Play();
                    
                    // One sound per damaged target.
                    SoundManager.Instance?.PlaySound(_attackSound_1.Key);
                    
                    //產生流血VFX
                    EffectManager.Instance.CreateVFX(EffectManager.Instance.BloodEffect, damageTarget.transform.position).SetActive(true);
                }
            }
        }

        /// <summary>
        /// 設置動作隨機值
        /// </summary>
        public void SetActionRandomValue()
        {
            // Random.value includes both 0 and 1, so a rate of 1 always satisfies CheckAction1.
            ActionRandomValue = UnityEngine.Random.value;
        }

        /// <summary>
        /// 角色攻擊-1
        /// </summary>
        private void CharacterAttackHandler()
        {
            if (_npcCharacter.CurrentTarget == null)
            {
                return;
            }
            
            var position = transform.position;
            var direction = _npcCharacter.CurrentTarget.position.DirectionIgnoreUpAxis(transform.position);

            // Chooses the facing side from the target's horizontal x: a target to the left gives
            // Vector3.left, otherwise Vector3.right, so the cone always opens toward the current
            // target.
            var forward = direction.x < 0 ? Vector3.left : Vector3.right;
            
            // The strike effect plays before the overlap test, so it also shows on misses.
            _attackVFX.Play();

            // Candidates come from a full 3D sphere around the pivot, while ReachTarget measures
            // only horizontal distance. A target well above or below can therefore fall outside
            // the sphere even after ReachTarget passes.
            foreach (var hit in Physics.OverlapSphere(position, _attackRadius, _attackLayerMask))
            {
                var target = hit.GetComponent<Entity>();
                var attackDirection = Vector3.Normalize(hit.transform.position - transform.position);
                // attackDirection keeps its vertical part, so a height difference widens the angle
                // to the horizontal forward. Only colliders within _attackRangeAngle on the
                // target's side are hit, which also leaves out other enemies standing behind the
                // boss.
                var angle = Vector3Extensions.GetAngle(attackDirection, forward);
                if (target != null && target != _character.Entity && _character.Entity.CheckAttackableEntity(target) && angle <= _attackRangeAngle)
                {
                    var damageTarget = target.GetComponent<Character>();

                    // Uses the same damage path as the fan, with the strike's Damage.
                    var damageResult = WeaponUtils.GetDamage(Damage, 0f, damageTarget.DefenceRate);

                    damageTarget.TakeDamage(damageResult.Damage, damageResult.IsCriticalHit);

                    var hitPoint = damageTarget.EffectPoint.position;

                    var effectObj = EffectManager.Instance.CreateVFX(_hitEffectPrefab, hitPoint);
                    effectObj.SetActive(true);

                    var vfx = effectObj.GetComponent<ParticleSystem>();

                    // Same mirroring rule as the fan's hit effect.
                    var x = attackDirection.x > 0 ? -1 : 1;

                    var scale = vfx.transform.localScale;
                    scale.x = 1 * x;
                    vfx.transform.localScale = scale;

                    vfx.Play();

                    SoundManager.Instance?.PlaySound(_attackSound_1.Key);

                    //產生流血VFX
                    EffectManager.Instance.CreateVFX(EffectManager.Instance.BloodEffect, damageTarget.transform.position).SetActive(true);
                }
            }
        }
        
        /// <summary>
        /// 攻擊方圓
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            // Editor drawing while selected: a red wire sphere of the strike radius around the
            // pivot.
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, _attackRadius);
        
            // Requires _flyFanPoint to be assigned. The blue line previews the throw along the
            // serialized _flyFanDirection, which is zero by default and then has no length, while
            // the real throw aims at the target.
            var feverPosition = _flyFanPoint.transform.position;
            Gizmos.color = Color.blue;
            var feverEndPosition = feverPosition + _flyFanDirection * _flyFanDistance;
            Gizmos.DrawLine(feverPosition, feverEndPosition);
        }

        public void StopVFX()
        {
        }
        
        public void Attack()
        {
            // Only starts the animation. Damage arrives later, when the clip raises OnAttack1 and
            // CharacterAttackHandler runs.
            _character.Animation.TriggerAttack1();
        }

        /// <summary>
        /// 絕招
        /// </summary>
        public void Attack2()
        {
            // Starts the fan animation. The damage is dealt when the clip raises OnAttack2.
            _character.Animation.TriggerAttack2();
            // Passes _flashColor to the character's animation for this move.
            _character.Animation.SetFlashColor(_flashColor);
        }

        private void LogMessage(string message)
        {
            // Adds a fixed tag to the message and prints only when _debug is on.
            if(_debug) Debug.Log($"[BossNPC_2]{message}");
        }
    }
}
