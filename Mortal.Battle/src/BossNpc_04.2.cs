/*
 * Drives a melee boss whose only damaging move is a short strike limited to a narrow cone toward
 * its current target. The state machine calls Attack to start the strike animation. The clip's
 * OnAttack1 event then runs CharacterAttackHandler, which overlaps a sphere, damages qualifying
 * entities and spawns hit, blood and sound effects. Flee starts the second animation, which deals
 * no damage from this component. SetActionRandomValue stores the roll that
 * BossNpc_04_StateTransition compares with UseActionRate1 to choose between striking and fleeing.
 */
using Mortal.Core;
using UnityEngine;
using NaughtyAttributes;
   
namespace Mortal.Battle
{
    public class BossNpc_04 : MonoBehaviour, IAttackCharacter, IMeleeCharacter
    {
        #region 設定欄位

        /// <summary>
        /// Values shared with BossNpc_04_StateTransition through the properties below.
        /// _useActionRate_1 is kept within 0..1 because it is compared against a Random.value roll.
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
        /// 使用近戰動作機率
        /// </summary>
        [SerializeField, MinValue(0), MaxValue(1), Label("近戰動作機率")]
        private float _useActionRate_1 = 0.8f;

        #endregion
       
        #region 特效欄位
        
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
        /// Must have a ParticleSystem on its root, because the handler plays it after spawning
        /// without a null check.
        /// </summary>
        [Header("打擊特效")]
        
        /// <summary>
        /// 一般攻擊
        /// </summary>
        [SerializeField, Label("一般攻擊")]
        private GameObject _hitEffectPrefab;

        #endregion

        #region 聲音欄位
        
        /// <summary>
        /// Played once per damaged target, and skipped when SoundManager has no instance.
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
        /// Must be assigned in the inspector. Awake subscribes only to OnAttack1, so the clip's
        /// second event reaches no handler here.
        /// </summary>
        [SerializeField]
        private BossNpc_04_AnimationEvent _characterAnimationEvent;
        
        #endregion
        
        [SerializeField]
        private bool _debug;
        
        private Character _character;
        
        private NpcCharacter _npcCharacter;
        
        private Vector3 _assaultSize = Vector3.zero;

        public float AttackRadius => _attackRadius;

        public float AttackRangeAngle => _attackRangeAngle;

        public float ActionRandomValue { get; private set; }
        
        public float UseActionRate1 => _useActionRate_1;

        /// <summary>
        /// 傷害
        /// </summary>
        public int Damage
        {
            get
            {
                // Base damage times the attack multiplier, rounded up and clamped at 0. For
                // example, 10 at a rate of 0.95 gives 9.5, which rounds up to 10.
                var damage = Mathf.CeilToInt(_damage * _character.AttackMultiplier.Rate);

                if (damage <= 0) return 0;
                
                return damage;
            }
        }
        
        private void Awake()
        {
            _character = GetComponent<Character>();
            _npcCharacter = GetComponent<NpcCharacter>();
            // Pairs with the removal in OnDestroy.
            _characterAnimationEvent.OnAttack1 += CharacterAttackHandler;
        }

        private void OnDestroy()
        {
            _characterAnimationEvent.OnAttack1 -= CharacterAttackHandler;
        }

        private void Update()
        {
            // The message is formatted every frame but prints only when _debug is set.
            LogMessage($"ActionProcessing: {_npcCharacter.ActionProcessing}");
        }
        
        /// <summary>
        /// 設置動作隨機值
        /// </summary>
        public void SetActionRandomValue()
        {
            // The roll includes both 0 and 1, so a rate of 1 always chooses the strike branch.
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

            // The facing side follows the target's horizontal x: left when it is negative,
            // otherwise right.
            var forward = direction.x < 0 ? Vector3.left : Vector3.right;
            
            _attackVFX.Play();

            // A full 3D sphere around the pivot, while ReachTarget checks horizontal distance
            // only.
            foreach (var hit in Physics.OverlapSphere(position, _attackRadius, _attackLayerMask))
            {
                var target = hit.GetComponent<Entity>();
                var attackDirection = Vector3.Normalize(hit.transform.position - transform.position);
                // A vertical offset widens the angle to the horizontal forward. Only colliders
                // within _attackRangeAngle on the target's side, excluding the boss itself and
                // entities that CheckAttackableEntity rejects, are damaged.
                var angle = Vector3Extensions.GetAngle(attackDirection, forward);
                if (target != null && target != _character.Entity && _character.Entity.CheckAttackableEntity(target) && angle <= _attackRangeAngle)
                {
                    // Assumes an attackable Entity also carries a Character.
                    var damageTarget = target.GetComponent<Character>();

                    // WeaponUtils receives Damage, a second argument of 0 and the defence rate.
                    // Its amount and critical flag go to TakeDamage.
                    var damageResult = WeaponUtils.GetDamage(Damage, 0f, damageTarget.DefenceRate);

                    damageTarget.TakeDamage(damageResult.Damage, damageResult.IsCriticalHit);

                    var hitPoint = damageTarget.EffectPoint.position;

                    var effectObj = EffectManager.Instance.CreateVFX(_hitEffectPrefab, hitPoint);
                    effectObj.SetActive(true);

                    var vfx = effectObj.GetComponent<ParticleSystem>();

                    // Mirrors the effect toward the boss: a target at positive x gets scale.x -1,
                    // and any other gets 1.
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
            // Editor gizmo showing the strike radius around the pivot.
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, _attackRadius);
        }

        public void StopVFX()
        {
        }
        
        public void Attack()
        {
            // Only starts the animation; damage waits for the OnAttack1 event.
            _character.Animation.TriggerAttack1();
        }

        /// <summary>
        /// 逃跑
        /// </summary>
        public void Flee()
        {
            // Fires the second attack trigger to flee; no damage handler is tied to it here.
            _character.Animation.TriggerAttack2();
        }

        private void LogMessage(string message)
        {
            if(_debug) Debug.Log($"[BossNPC_2]{message}");
        }
    }
}
