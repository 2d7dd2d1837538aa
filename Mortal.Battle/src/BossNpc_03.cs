/*
 * Runs this boss's two attacks: a melee sweep and a fan strike that uses a capsule overlap. The
 * attack and ultimate states call Attack1 or Attack2 to start an animation. The animation event
 * component later raises OnAttack1 or OnAttack2, and the handlers subscribed in Awake then run the
 * physics overlap, apply damage through each target's Character, and spawn hit, blood and sound
 * effects. ActionRandomValue is rolled on entry to the action state, and the transition class
 * compares it with UseActionRate1 to pick the branch. Both damage values scale with the
 * Character's attack multiplier.
 */
using Mortal.Core;
using NaughtyAttributes;
using System;
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// 火焰之靈
    /// </summary>
    public class BossNpc_03 : MonoBehaviour, IAttackCharacter, IMeleeCharacter
    {
        /// <summary>
        /// Largest angle allowed between the direction to a collider and the left or right axis on
        /// the target's side. Both the melee hit filter and ReachTarget in the transition class use
        /// it.
        /// </summary>
        [Header("設定")]
        [SerializeField, Label("攻擊範圍角度")]
        private float _attackRangeAngle = 15f;
        /// <summary>
        /// Base melee damage before the attack multiplier is applied in Damage.
        /// </summary>
        [SerializeField, Label("攻擊傷害")]
        private int _damage = 10;
        /// <summary>
        /// Base fan-strike damage, scaled through Damage_2.
        /// </summary>
        [SerializeField, Label("絕招傷害")]
        private int _damage_2 = 80;
        /// <summary>
        /// Layers searched by both the melee sphere overlap and the fan capsule overlap.
        /// </summary>
        [SerializeField, Label("一般攻擊碰撞")]
        private LayerMask _attackLayerMask;
        /// <summary>
        /// Radius of the melee overlap sphere around the boss. It is also the flat-distance limit
        /// in ReachTarget.
        /// </summary>
        [SerializeField, Label("攻擊半徑")]
        private float _attackRadius = 1f;
        /// <summary>
        /// Start of the fan capsule. The far end is placed along the direction to the target, not
        /// along _flyFanDirection.
        /// </summary>
        [SerializeField, Label("飛扇發射位置")]
        private Transform _flyFanPoint;
        /// <summary>
        /// Read only by the editor gizmo.
        /// </summary>
        [SerializeField, Label("飛扇攻擊方向")]
        private Vector3 _flyFanDirection = Vector3.zero;
        /// <summary>
        /// Capsule radius, so the hit zone reaches this far around the segment and past both of its
        /// ends.
        /// </summary>
        [SerializeField, Label("飛扇攻擊半徑")]
        private float _flyFanRadius = 1f;
        [SerializeField, Label("飛扇攻擊距離")]
        private float _flyFanDistance = 1f;
        [SerializeField, Label("閃爍顏色")]
        private Color _flashColor = Color.white;
        /// <summary>
        /// Threshold for ActionRandomValue. Rolls at or below it take the move-and-melee path, and
        /// rolls above it go to the ultimate. With 0.8, a roll of exactly 0.8 still picks melee.
        /// </summary>
        [SerializeField, MinValue(0), MaxValue(1), Label("近戰動作機率")]
        private float _useActionRate_1 = 0.8f;

        [Header("攻擊特效")]
        [SerializeField, Label("一般攻擊")]
        private ParticleSystem _attackVFX;
        [SerializeField, Label("煙塵")]
        private ParticleSystem _dustVFX;
        [SerializeField, Label("飛扇攻擊")]
        private ParticleSystem _flyFanAttackVFX;

        [Header("打擊特效")]
        [SerializeField, Label("一般攻擊")]
        private GameObject _hitEffectPrefab;

        [SerializeField, Label("飛扇攻擊")]
        private GameObject _flyFanHitEffectPrefab;

        [Header("聲音")]
        [SerializeField]
        private SoundData _attackSound_1;

        /// <summary>
        /// Awake dereferences this to subscribe, so it has to be assigned in the inspector.
        /// </summary>
        [SerializeField]
        private BossNpc_03_AnimationEvent _characterAnimationEvent;

        /// <summary>
        /// Turns on the per-frame ActionProcessing log in Update.
        /// </summary>
        [SerializeField]
        private bool _debug;

        /// <summary>
        /// Fetched in Awake. Damage, Damage_2 and both handlers read the attack multiplier and
        /// Entity from it.
        /// </summary>
        private Character _character;

        private NpcCharacter _npcCharacter;

        private Vector3 _assaultSize = Vector3.zero;    //衝刺戳傷區域大小

        public float AttackRadius => _attackRadius;

        public float AttackRangeAngle => _attackRangeAngle;

        /// <summary>
        /// Roll in the 0 to 1 range, written by SetActionRandomValue and read by CheckAction1 and
        /// CheckAction2.
        /// </summary>
        public float ActionRandomValue { get; private set; }

        public float UseActionRate1 => _useActionRate_1;

        /// <summary>
        /// Rounds the scaled damage up and clamps it at zero. For example, 10 × 1.25 = 12.5 becomes
        /// 13, and a multiplier rate of 0 or below gives 0.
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
        /// Same rounding and clamp as Damage. For example, 80 × 0.5 gives 40, and 80 × 0.33 = 26.4
        /// becomes 27.
        /// </summary>
        public int Damage_2
        {
            get
            {
                int damage = Mathf.CeilToInt((_damage_2 * _character.AttackMultiplier.Rate));
                if (damage <= 0)
                {
                    return 0;
                }
                return damage;
            }
        }

        /// <summary>
        /// Hooks the animation events so the hit checks run when the animation raises them, not
        /// when Attack1 or Attack2 is called.
        /// </summary>
        private void Awake()
        {
            _character = GetComponent<Character>();
            _npcCharacter = GetComponent<NpcCharacter>();
            _characterAnimationEvent.OnAttack1 += CharacterAttackHandler;
            _characterAnimationEvent.OnAttack2 += CharacterAttack2Handler;
        }

        /// <summary>
        /// Detaches the same handlers so the event component keeps no reference to this destroyed
        /// boss.
        /// </summary>
        private void OnDestroy()
        {
            _characterAnimationEvent.OnAttack1 -= CharacterAttackHandler;
            _characterAnimationEvent.OnAttack2 -= CharacterAttack2Handler;
        }

        private void Update()
        {
            LogMessage($"ActionProcessing: {_npcCharacter.ActionProcessing}");
        }

        /// <summary>
        /// Fan strike, raised by OnAttack2 after Attack2 starts the animation. It returns early if
        /// there is no target. Unlike the melee handler it has no angle filter: every valid entity
        /// inside the capsule is hit.
        /// </summary>
        private void CharacterAttack2Handler()
        {
            if (_npcCharacter.CurrentTarget == null)
            {
                return;
            }

            Vector3 currentPos = transform.position;

            // Horizontal direction to the target, which also serves as the capsule axis.
            Vector3 characterDirection = _npcCharacter.CurrentTarget.position.DirectionIgnoreUpAxis(transform.position);

            Vector3 direction = characterDirection.x < 0 ? Vector3.left : Vector3.right;

            _flyFanAttackVFX.Play();

            var point1 = _flyFanPoint.position;
            // The segment length is _flyFanDistance scaled by characterDirection. The capsule then
            // adds _flyFanRadius all around that segment.
            var point2 = point1 + (characterDirection * _flyFanDistance);

            var colliders = Physics.OverlapCapsule(point1, point2, _flyFanRadius, _attackLayerMask);
            foreach (var collider in colliders)
            {
                Entity entity = collider.GetComponent<Entity>();
                Vector3 dir = Vector3.Normalize(collider.transform.position - transform.position);

                // Skips colliders that have no Entity, the boss's own Entity, and entities its
                // Entity does not accept as attack targets.
                if (entity != null && entity != _character.Entity &&
                    _character.Entity.CheckAttackableEntity(entity))
                {
                    var targetCharacter = entity.GetComponent<Character>();

                    var result = WeaponUtils.GetDamage(Damage_2, 0f, targetCharacter.DefenceRate);
                    targetCharacter.TakeDamage(result.Damage, result.IsCriticalHit);

                    Vector3 createPos = targetCharacter.EffectPoint.position;

                    GameObject vfx = EffectManager.Instance.CreateVFX(_flyFanHitEffectPrefab, createPos);
                    vfx.SetActive(true);

                    ParticleSystem vfx2 = vfx.GetComponent<ParticleSystem>();
                    // Flips the hit effect horizontally by side. A collider to the right (dir.x >
                    // 0) gets x scale -1, and any other gets +1. This replaces the prefab's x
                    // scale magnitude with 1.
                    float dirX = dir.x > 0 ? -1f : 1f;
                    var scale = vfx2.transform.localScale;
                    scale.x = 1f * dirX;
                    vfx2.transform.localScale = scale;
                    vfx2.Play();

                    // Reuses the melee hit sound. The null-conditional skips the sound when no
                    // SoundManager instance exists.
                    SoundManager.Instance?.PlaySound(_attackSound_1.Key);

                    EffectManager.Instance.CreateVFX(EffectManager.Instance.BloodEffect, targetCharacter.transform.position).SetActive(true);
                }

            }

        }

        /// <summary>
        /// Called by the action state on entry. Random.value includes both 0 and 1, so with a rate
        /// of 1 CheckAction1 always passes.
        /// </summary>
        public void SetActionRandomValue()
        {
            ActionRandomValue = UnityEngine.Random.value;
        }

        /// <summary>
        /// Melee hit, raised by OnAttack1. It picks left or right from the sign of the target's x
        /// offset. It then damages only colliders inside the sphere whose direction lies within
        /// _attackRangeAngle of that side.
        /// </summary>
        private void CharacterAttackHandler()
        {
            if (_npcCharacter.CurrentTarget == null)
            {
                return;
            }

            Vector3 currentPos = transform.position;

            // An x offset of exactly 0 counts as right.
            Vector3 direction = _npcCharacter.CurrentTarget.position.DirectionIgnoreUpAxis(transform.position).x < 0 ? Vector3.left : Vector3.right;

            _attackVFX.Play();

            var colliders = Physics.OverlapSphere(currentPos, _attackRadius, _attackLayerMask);
            foreach (var collider in colliders)
            {
                Entity entity = collider.GetComponent<Entity>();
                // This direction is not flattened, so a height difference between boss and
                // collider adds to the angle.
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
                    float dirX = dir.x > 0 ? -1f : 1f;
                    var scale = vfx2.transform.localScale;
                    scale.x = 1f * dirX;
                    vfx2.transform.localScale = scale;

                    vfx2.Play();

                    SoundManager.Instance?.PlaySound(_attackSound_1.Key);

                    EffectManager.Instance.CreateVFX(EffectManager.Instance.BloodEffect, targetCharacter.transform.position).SetActive(true);
                }

            }
        }

        /// <summary>
        /// Red sphere shows the melee radius. Blue line runs from _flyFanPoint along
        /// _flyFanDirection × _flyFanDistance.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, _attackRadius);

            Vector3 point1 = _flyFanPoint.transform.position;
            Gizmos.color = Color.blue;
            Vector3 point2 = point1 + (_flyFanDirection * _flyFanDistance);

            Gizmos.DrawLine(point1, point2);
        }


        public void StopVFX()
        {
        }

        /// <summary>
        /// Only starts the animation. Damage is dealt later in CharacterAttackHandler, once the
        /// animation raises OnAttack1.
        /// </summary>
        public void Attack1()
        {
            _character.Animation.TriggerAttack1();
        }

        /// <summary>
        /// Starts the fan-strike animation and sets the flash color. The hit follows in
        /// CharacterAttack2Handler through OnAttack2.
        /// </summary>
        public void Attack2()
        {
            _character.Animation.TriggerAttack2();
            _character.Animation.SetFlashColor(_flashColor);
        }

        /// <summary>
        /// Writes to the console only when _debug is true.
        /// </summary>
        private void LogMessage(string message)
        {
            if (!_debug)
            {
                return;
            }

            Debug.Log($"[BossNPC_2]" + message);
        }

    }
}
