/*
 * Runs a second boss that has a melee attack and a flee move. Attack1 starts the attack animation.
 * OnAttack1, subscribed in Awake, then runs the sphere-and-angle hit check, which damages valid
 * targets and spawns hit, blood and sound effects. Flee plays the second attack animation.
 * ActionRandomValue, rolled on each entry to the action state, is compared with UseActionRate1 to
 * choose between moving to attack and fleeing.
 */
using Mortal.Core;
using NaughtyAttributes;
using System;
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// 紅葉靈
    /// </summary>
    public class BossNpc_04 : MonoBehaviour, IAttackCharacter, IMeleeCharacter
    {
        [Header("設定")]
        [SerializeField, Label("攻擊範圍角度")]
        private float _attackRangeAngle = 15f;
        [SerializeField, Label("攻擊傷害")]
        private int _damage = 10;
        [SerializeField, Label("一般攻擊碰撞")]
        private LayerMask _attackLayerMask;
        [SerializeField, Label("攻擊半徑")]
        private float _attackRadius = 1f;
        /// <summary>
        /// Rolls at or below this value go to the melee path and rolls above it go to fleeing. With
        /// 0.8, about one roll in five flees.
        /// </summary>
        [SerializeField, MinValue(0), MaxValue(1), Label("近戰動作機率")]
        private float _useActionRate_1 = 0.8f;

        [Header("攻擊特效")]
        [SerializeField, Label("一般攻擊")]
        private ParticleSystem _attackVFX;
        [SerializeField, Label("煙塵")]
        private ParticleSystem _dustVFX;

        [Header("打擊特效")]
        [SerializeField, Label("一般攻擊")]
        private GameObject _hitEffectPrefab;

        [Header("聲音")]
        [SerializeField]
        private SoundData _attackSound_1;

        /// <summary>
        /// Awake dereferences this, so it has to be set in the inspector.
        /// </summary>
        [SerializeField]
        private BossNpc_04_AnimationEvent _characterAnimationEvent;

        [SerializeField]
        private bool _debug;

        private Character _character;

        private NpcCharacter _npcCharacter;

        private Vector3 _assaultSize = Vector3.zero;    //衝刺戳傷區域大小

        public float AttackRadius => _attackRadius;

        public float AttackRangeAngle => _attackRangeAngle;

        public float ActionRandomValue { get; private set; }

        public float UseActionRate1 => _useActionRate_1;

        /// <summary>
        /// Rounds up and clamps at zero. For example, 10 × 1.05 = 10.5 becomes 11, and a rate of 0
        /// or below gives 0.
        /// </summary>
        public int Damage
        {
            get
            {
                int damage = Mathf.CeilToInt((_damage * _character.AttackMultiplier.Rate));
                if (damage <= 0)
                {
                    return 0;
                }
                return damage;
            }
        }

        /// <summary>
        /// Hooks OnAttack1 so the damage lands on the animation's hit frame rather than when
        /// Attack1 is called.
        /// </summary>
        private void Awake()
        {
            _character = GetComponent<Character>();
            _npcCharacter = GetComponent<NpcCharacter>();
            _characterAnimationEvent.OnAttack1 += CharacterAttackHandler;
        }

        private void OnDestroy()
        {
            _characterAnimationEvent.OnAttack1 -= CharacterAttackHandler;
        }

        private void Update()
        {
            LogMessage($"ActionProcessing: {_npcCharacter.ActionProcessing}");
        }


        /// <summary>
        /// Called on entry to the action state. The value lies in the 0 to 1 range, inclusive.
        /// </summary>
        public void SetActionRandomValue()
        {
            ActionRandomValue = UnityEngine.Random.value;
        }

        /// <summary>
        /// Works like BossNpc_03's melee handler. Left or right is chosen by the sign of the
        /// target's x offset, and only colliders inside the sphere and within _attackRangeAngle of
        /// that side take damage.
        /// </summary>
        private void CharacterAttackHandler()
        {
            if (_npcCharacter.CurrentTarget == null)
            {
                return;
            }

            Vector3 currentPos = transform.position;

            Vector3 direction = _npcCharacter.CurrentTarget.position.DirectionIgnoreUpAxis(transform.position).x < 0 ? Vector3.left : Vector3.right;

            _attackVFX.Play();

            var colliders = Physics.OverlapSphere(currentPos, _attackRadius, _attackLayerMask);
            foreach (var collider in colliders)
            {
                Entity entity = collider.GetComponent<Entity>();
                // Not flattened, so a vertical offset widens the angle.
                Vector3 dir = Vector3.Normalize(collider.transform.position - transform.position);

                float angle = Vector3Extensions.GetAngle(dir, direction);

                if (entity != null && entity != _character.Entity &&
                    _character.Entity.CheckAttackableEntity(entity) && angle <= _attackRangeAngle)
                {
                    var targetCharacter = entity.GetComponent<Character>();

                    var result = WeaponUtils.GetDamage(Damage, 0f, targetCharacter.DefenceRate);
                    targetCharacter.TakeDamage(result.Damage, result.IsCriticalHit);

                    Vector3 createPos = targetCharacter.EffectPoint.position;


                    GameObject vfx = EffectManager.Instance.CreateVFX(_hitEffectPrefab, createPos);
                    vfx.SetActive(true);


                    ParticleSystem vfx2 = vfx.GetComponent<ParticleSystem>();
                    // Flips the hit effect by side. A collider to the right gets x scale -1, and
                    // any other gets +1.
                    float dirX = dir.x > 0 ? -1f : 1f;
                    var scale = vfx2.transform.localScale;
                    scale.x = 1f * dirX;
                    vfx2.transform.localScale = scale;

                    vfx2.Play();

                    // Plays only if a SoundManager instance exists.
                    SoundManager.Instance?.PlaySound(_attackSound_1.Key);

                    EffectManager.Instance.CreateVFX(EffectManager.Instance.BloodEffect, targetCharacter.transform.position).SetActive(true);
                }

            }
        }

        /// <summary>
        /// Shows the melee radius in the editor.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, _attackRadius);
        }


        public void StopVFX()
        {
        }

        /// <summary>
        /// 一般攻擊
        /// </summary>
        public void Attack1()
        {
            // Damage follows from CharacterAttackHandler once the animation raises OnAttack1.
            _character.Animation.TriggerAttack1();
        }

        /// <summary>
        /// 逃跑
        /// </summary>
        public void Flee()
        {
            // Reuses the second attack trigger to play the flee animation.
            _character.Animation.TriggerAttack2();
        }

        private void LogMessage(string message)
        {
            // Logs only when _debug is enabled.
            if (!_debug)
            {
                return;
            }

            Debug.Log($"[BossNPC_2]" + message);
        }

    }
}
