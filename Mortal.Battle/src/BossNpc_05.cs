/*
 * Drives a melee boss's two attacks and the signal that starts its sprint. Animator events reach
 * it through the linked animation-event component. The two attack events run a sphere-and-angle
 * hit test with the matching radius and angle, and the jump event raises StartSprint, which the
 * second attack state waits for before it moves. State classes call Attack1 and Attack2 to fire
 * animator triggers and read the tuning values through the public properties. They also call
 * SetActionRandomValue to draw the number that decides whether the second attack is used.
 */
using Mortal.Core;
using UnityEngine;

namespace Mortal.Battle
{
    public class BossNpc_05 : MonoBehaviour, IAttackCharacter, IMeleeCharacter
    {
        [Header("設定")]
        [SerializeField]
        [NaughtyAttributes.Label("攻擊範圍角度1")]
        private float _attackRangeAngle_1 = 15f;

        [SerializeField]
        [NaughtyAttributes.Label("攻擊範圍角度2")]
        private float _attackRangeAngle_2 = 15f;

        [SerializeField]
        [NaughtyAttributes.Label("攻擊傷害")]
        private int _damage = 10;

        [SerializeField]
        [NaughtyAttributes.Label("一般攻擊碰撞")]
        private LayerMask _attackLayerMask;

        [SerializeField]
        [NaughtyAttributes.Label("攻擊半徑1")]
        private float _attackRadius_1 = 1f;

        [SerializeField]
        [NaughtyAttributes.Label("攻擊半徑2")]
        private float _attackRadius_2 = 1f;

        /// <summary>
        /// Search range passed to the target search each time the action state is entered.
        /// </summary>
        [SerializeField]
        [NaughtyAttributes.Label("鎖定距離")]
        private float _checkDistance_2 = 1f;

        /// <summary>
        /// The second attack is chosen when the drawn value is at least this threshold, so its
        /// chance is about one minus the threshold: 0.3 gives roughly 70%, and 0.5 gives an even
        /// split.
        /// </summary>
        [SerializeField]
        [NaughtyAttributes.Label("使用攻擊2機率")]
        private float _useAttack_2_rate = 0.5f;

        /// <summary>
        /// Passed to the movement speed multiplier's SetIncrement when the second attack state is
        /// entered, and reset when it exits.
        /// </summary>
        [SerializeField]
        [NaughtyAttributes.Label("衝刺加速")]
        private float _sprintSpeed = 1f;

        [SerializeField]
        [NaughtyAttributes.Label("衝刺最大距離")]
        private float _sprintMaxDistance = 3f;

        private Vector3 _assaultSize = Vector3.zero;

        [Header("攻擊特效")]
        [SerializeField]
        [NaughtyAttributes.Label("一般攻擊")]
        private ParticleSystem _attackVFX;

        [SerializeField]
        [NaughtyAttributes.Label("煙塵")]
        private ParticleSystem _dustVFX;

        [Header("打擊特效")]
        [SerializeField]
        [NaughtyAttributes.Label("一般攻擊")]
        private GameObject _hitEffectPrefab;

        [Header("聲音")]
        [SerializeField]
        private SoundData _attackSound_1;

        [SerializeField]
        private BossNpc_05_AnimationEvent _characterAnimationEvent;

        [SerializeField]
        private bool _debug = false;

        private Character    _character;
        private NpcCharacter _npcCharacter;

        /// <summary>
        /// Raised by the jump animation event and cleared on entry to and exit from the second
        /// attack state; that state moves the boss only while this is true.
        /// </summary>
        public bool StartSprint { get; set; }

        public float AttackRadius => _attackRadius_1;

        public float AttackRadius_2 => _attackRadius_2;
        public float AttackRangeAngle => _attackRangeAngle_1;
        public float AttackRangeAngle_2 => _attackRangeAngle_2;
        public float CheckDistance_2 => _checkDistance_2;
        public float UseAttack_2_Rate => _useAttack_2_rate;
        public float SprintSpeed => _sprintSpeed;
        public float SprintMaxDistance => _sprintMaxDistance;
        /// <summary>
        /// Uniform value in [0, 1] from Random.value, redrawn each time the action state is
        /// entered.
        /// </summary>
        public float ActionRandomValue { get; private set; }

        /// <summary>
        /// Base damage is scaled by the character's attack multiplier, rounded up and clamped at
        /// zero. For example, 10 with a rate of 1.25 gives 12.5, which becomes 13; a negative rate
        /// gives 0.
        /// </summary>
        public int Damage
        {
            get
            {
                int damage = Mathf.CeilToInt(_damage * _character.AttackMultiplier.Rate);

                if (damage <= 0) damage = 0;

                return damage;
            }
        }

        /// <summary>
        /// Caches the sibling components and subscribes to the three animation events. The event
        /// component is assigned in the inspector, and OnDestroy removes the same three handlers.
        /// </summary>
        private void Awake()
        {
            _character    = GetComponent<Character>();
            _npcCharacter = GetComponent<NpcCharacter>();

            _characterAnimationEvent.OnAttack1 += OnAttack1_Handler;

            _characterAnimationEvent.OnAttack2 += OnAttack2_Handler;

            _characterAnimationEvent.OnJump += OnJumpHandler;
        }

        private void OnDestroy()
        {
            _characterAnimationEvent.OnAttack1 -= OnAttack1_Handler;

            _characterAnimationEvent.OnAttack2 -= OnAttack2_Handler;

            _characterAnimationEvent.OnJump -= OnJumpHandler;
        }

        private void Update() { LogMessage($"ActionProcessing: {_npcCharacter.ActionProcessing}"); }

        private void OnJumpHandler() { StartSprint = true; }

        public void SetActionRandomValue() { ActionRandomValue = Random.value; }

        private void OnAttack1_Handler() { CastAttack(_attackRadius_1, _attackRangeAngle_1, Damage); }

        private void OnAttack2_Handler() { CastAttack(_attackRadius_2, _attackRangeAngle_2, Damage); }

        /// <summary>
        /// Damages every attackable entity inside the sphere whose direction lies within
        /// attackAngle of the side the target is on. rightDirection is world left or world right,
        /// picked by the sign of the horizontal x offset to the target. So, with a small angle, a
        /// collider on the other side of the boss misses even when it is inside the radius. Each
        /// hit applies damage after defence, spawns a hit effect mirrored toward the boss, plays
        /// the attack sound and spawns blood.
        /// </summary>
        private void CastAttack(float attackRadius, float attackAngle, int damage)
        {
            // With no target there is no side to aim at, so the whole cast is skipped, including
            // its effect.
            if (_npcCharacter.CurrentTarget == null) return;

            Vector3   position = transform.position;
            Collider[] hits;
            Vector3   rightDirection =
                Vector3Extensions.DirectionIgnoreUpAxis(_npcCharacter.CurrentTarget.position, transform.position).x < 0
                    ? Vector3.left
                    : Vector3.right;

            // Plays once per cast, whether or not anything is hit.
            _attackVFX.Play();

            hits =  Physics.OverlapSphere(position, attackRadius, _attackLayerMask);
            foreach (var collider in hits)
            {
                Entity entity    = collider.GetComponent<Entity>();
                Vector3 direction = Vector3.Normalize(collider.transform.position - transform.position);
                float angle     = Vector3Extensions.GetAngle(direction, rightDirection);
                // Skips colliders without an Entity, the boss itself, entities the boss's Entity
                // does not treat as attackable, and anything outside the angle.
                if (entity != null && entity != _character.Entity && _character.Entity.CheckAttackableEntity(entity) &&
                    angle <= attackAngle)
                {
                    Character targetCharacter = entity.GetComponent<Character>();
                    WeaponDamageResult result = WeaponUtils.GetDamage(damage, 0, targetCharacter.DefenceRate);

                    targetCharacter.TakeDamage(result.Damage, result.IsCriticalHit);

                    Vector3 effectPoint = targetCharacter.EffectPoint.position;
                    GameObject hitEffect = EffectManager.Instance.CreateVFX(_hitEffectPrefab, effectPoint);
                    hitEffect.SetActive(true);

                    ParticleSystem circleVFX = hitEffect.GetComponent<ParticleSystem>();

                    // Mirrors the hit effect so it faces away from the boss: a target to the
                    // boss's right (direction.x > 0) gets an x scale of -1, otherwise 1.
                    float   directionX  = direction.x > 0 ? -1 : 1;
                    Vector3 vfxRotation = circleVFX.transform.localScale;
                    vfxRotation.x                    = 1 * directionX;
                    circleVFX.transform.localScale   = vfxRotation;

                    circleVFX.Play();

                    // Runs once per target hit, so two targets caught in one swing play the sound
                    // twice; with no SoundManager instance the call is skipped.
                    SoundManager.Instance?.PlaySound(_attackSound_1.Key);

                    GameObject blood = EffectManager.Instance.CreateVFX(EffectManager.Instance.BloodEffect,
                                                                        targetCharacter.transform.position);
                    blood.SetActive(true);
                }
            }
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            // Only the first attack radius is drawn.
            Gizmos.DrawWireSphere(transform.position, _attackRadius_1);
        }

        public void StopVFX() { }

        /// <summary>
        /// Only fires the animator trigger; damage lands later, when the animation raises its
        /// attack event.
        /// </summary>
        public void Attack1() { _character.Animation.TriggerAttack1(); }

        public void Attack2() { _character.Animation.TriggerAttack2(); }

        private void LogMessage(string message)
        {
            // Messages are written only when the debug box is ticked in the inspector.
            if (_debug) Debug.Log($"[BossNPC_5]{message}");
        }
    }
}
