/*
 * Drives the second boss's combat: its inspector settings, the rolled action value and three
 * animation-driven attacks. Attack1 and Fishing only start animations. The hits land later, when
 * BossNpc_02_AnimationEvent raises OnAttack1, Fishing and OnAttack2; Awake subscribes to these and
 * OnDestroy unsubscribes. Fishing stores the direction to the target and shows a ground marker,
 * and the Fishing event then pulls attackable entities near that point toward the boss. OnAttack2
 * clears the marker, ends their Magnet effect and strikes every attackable entity around the boss
 * with Damage_2, while the normal attack hits only within AttackRadius and the facing angle.
 */
using NaughtyAttributes;
using System;
using Mortal.Core;
using UnityEngine;

namespace Mortal.Battle
{
    public class BossNpc_02 : MonoBehaviour, IAttackCharacter, IMeleeCharacter
    {
        [Header("攻擊特效")]
        [SerializeField, Label("一般攻擊")]
        private ParticleSystem _attackVFX = null;

        [SerializeField, Label("煙塵")]
        private ParticleSystem _dustVFX = null;

        [SerializeField, Label("釣魚攻擊")]
        private ParticleSystem _fishingAttackVFX = null;

        [Header("打擊特效")]
        [SerializeField, Label("一般攻擊")]
        private GameObject _hitEffectPrefab = null;

        [SerializeField, Label("釣魚攻擊")]
        private GameObject _fishingEffectPrefab = null;

        /// <summary>
        /// Persistent ground marker that must be assigned, since Awake calls Setup on it. It is
        /// sized in Awake, placed and played by Fishing, and stopped by StopVFX and the finishing
        /// strike.
        /// </summary>
        [SerializeField, Label("釣魚範圍落點")]
        private DropEffectVFX _fishingDropEffect = null;

        [Header("設定")]
        [SerializeField, Label("攻擊範圍角度")]
        private float _attackRangeAngle = 15f;

        /// <summary>
        /// Base for the Damage property, which multiplies it by AttackMultiplier.Rate, rounds up
        /// and clamps at 0. For example, 10 at rate 1.25 gives 12.5, rounded up to 13.
        /// </summary>
        [SerializeField, Label("攻擊傷害")]
        private int _damage = 10;

        /// <summary>
        /// Base for Damage_2, scaled the same way: 80 at rate 0.5 gives 40.
        /// </summary>
        [SerializeField, Label("絕招傷害")]
        private int _damage_2 = 80;

        /// <summary>
        /// Layers searched by both OverlapSphere attacks and by the fishing sphere cast.
        /// </summary>
        [SerializeField, Label("一般攻擊碰撞")]
        private LayerMask _attackLayerMask = 0;

        [SerializeField, Label("攻擊半徑")]
        private float _attackRadius = 1f;

        /// <summary>
        /// Radius of the finishing strike's sphere, centred on the boss itself and not on the
        /// fishing point.
        /// </summary>
        [SerializeField, Label("釣魚攻擊半徑")]
        private float _fishingAttackRadius = 1f;

        /// <summary>
        /// The inspector value is only a starting point. Fishing overwrites it with the flat
        /// direction to the target, and FishingHandler and the gizmo read whatever was stored last.
        /// </summary>
        [SerializeField, Label("釣魚方向")]
        private Vector3 _fishingDirection = Vector3.zero;

        /// <summary>
        /// Radius of the pull's sphere cast and of both ground markers sized with Setup.
        /// </summary>
        [SerializeField, Label("釣魚半徑")]
        private float _fishingRadius = 1f;

        [SerializeField, Label("釣魚距離")]
        private float _fishingDistance = 1f;

        /// <summary>
        /// How long the Magnet effect added by FishingHandler lasts; the finishing strike ends it
        /// early on anyone it hits.
        /// </summary>
        [SerializeField, Label("釣魚吸引時間")]
        private float _fishingDuration = 1f;

        /// <summary>
        /// Applied as impact only by the finishing strike; the normal attack adds no knockback.
        /// </summary>
        [SerializeField, Label("擊退力量")]
        private float _attackForce = 30f;

        [SerializeField, Label("閃爍顏色")]
        private Color _flashColor = Color.white;

        /// <summary>
        /// Threshold for the roll: a roll at or below it picks action 1 (move in and attack), a
        /// roll above it picks the ultimate. With 0.8, about four in five choices are action 1.
        /// </summary>
        [SerializeField, Label("近戰動作機率"), MinValue(0), MaxValue(1)]
        private float _useActionRate_1 = 0.8f;

        [Header("聲音")]
        [SerializeField] private SoundData _attackSound_1;
        [SerializeField] private SoundData _fishSound_1;
        /// <summary>
        /// Must be assigned, because Awake subscribes to its events directly.
        /// </summary>
        [SerializeField] private BossNpc_02_AnimationEvent _characterAnimationEvent = null;

        private Character _character = null;
        private NpcCharacter _npcCharacter = null;
        private Vector3 _assaultSize = Vector3.zero;

        /// <summary>
        /// When set, Update logs ActionProcessing every frame through LogMessage.
        /// </summary>
        [SerializeField] private bool _debug;

        // 攻擊半徑
        public float AttackRadius { get { return _attackRadius; } }

        // 攻擊範圍角度
        public float AttackRangeAngle => _attackRangeAngle;

        // 動作隨機值，範圍是[0, 1]
        public float ActionRandomValue { get; private set; } = 0;

        // 任意動作機率值
        public float UseActionRate1 { get => _useActionRate_1; }

        // 傷害
        public int Damage { get { return Mathf.Max(0, Mathf.CeilToInt(_damage * _character.AttackMultiplier.Rate)); } }

        // 絕招傷害
        public int Damage_2 { get { return Mathf.Max(0, Mathf.CeilToInt(_damage_2 * _character.AttackMultiplier.Rate)); } }

        /// <summary>
        /// Components are fetched from the same GameObject. The handlers subscribed here are the
        /// only code in this class that deals damage.
        /// </summary>
        private void Awake()
        {
            _character = GetComponent<Character>();
            _npcCharacter = GetComponent<NpcCharacter>();
            _characterAnimationEvent.OnAttack1 += CharacterAttackHandler;
            _characterAnimationEvent.Fishing += FishingHandler;
            _characterAnimationEvent.OnAttack2 += FinishingAttackHandler;
            _fishingDropEffect.Setup(_fishingRadius);
        }

        /// <summary>
        /// Removes the same three handlers, so the event source no longer calls into this destroyed
        /// component.
        /// </summary>
        private void OnDestroy()
        {
            _characterAnimationEvent.OnAttack1 -= CharacterAttackHandler;
            _characterAnimationEvent.Fishing -= FishingHandler;
            _characterAnimationEvent.OnAttack2 -= FinishingAttackHandler;
        }

        private void Update()
        {
            LogMessage($"ActionProcessing: {_npcCharacter.ActionProcessing}");
        }

        /// <summary>
        /// Finishing strike on OnAttack2. The marker is stopped before the target check, so it
        /// disappears even when the target is gone.
        /// </summary>
        private void FinishingAttackHandler()
        {
            _fishingDropEffect.StopEffect();
            if (_npcCharacter.CurrentTarget == null)
                return;

            _dustVFX.Play();
            var origin = transform.position;
            var forward = _npcCharacter.CurrentTarget.position.DirectionIgnoreUpAxis(transform.position).x < 0f ? Vector3.left : Vector3.right;
            _fishingAttackVFX.Play();
            // Every attackable entity in this sphere around the boss is hit, whichever side it
            // stands on.
            Collider[] targetsInViewRadius = Physics.OverlapSphere(origin, _fishingAttackRadius, _attackLayerMask);
            foreach (var target in targetsInViewRadius)
            {
                var entity = target.GetComponent<Entity>();
                var targetDirection = Vector3.Normalize(target.transform.position - transform.position);
                float targetAngle = targetDirection.GetAngle(forward);
                if (entity != null && entity != _character.Entity && _character.Entity.CheckAttackableEntity(entity))
                {
                    var character = entity.GetComponent<Character>();
                    // Damage_2 goes through WeaponUtils.GetDamage with the target's DefenceRate.
                    // The result also tells TakeDamage whether the hit is critical.
                    var damageResult = WeaponUtils.GetDamage(Damage_2, 0, character.DefenceRate);
                    character.TakeDamage(damageResult.Damage, damageResult.IsCriticalHit);
                    character.AddImpact(targetDirection, _attackForce);
                    // Ends any Magnet pull from FishingHandler on this character as the strike
                    // lands.
                    character.StateEffect.FinishEffect(StateEffectType.Magnet);
                    var vfxPosition = character.EffectPoint.position;
                    var hitEffect = EffectManager.Instance.CreateVFX(_hitEffectPrefab, vfxPosition);
                    hitEffect.SetActive(true);
                    var particle = hitEffect.GetComponent<ParticleSystem>();
                    // Mirrors the hit effect by side: a target to the right (x offset > 0) gets
                    // scale x of -1, and one to the left keeps 1.
                    float vfxScaleX = targetDirection.x > 0 ? -1 : 1;
                    var scale = particle.transform.localScale;
                    scale.x = 1 * vfxScaleX;
                    particle.transform.localScale = scale;
                    particle.Play();
                    SoundManager.Instance?.PlaySound(_attackSound_1.Key);

                    var bloodEffect = EffectManager.Instance.CreateVFX(EffectManager.Instance.BloodEffect, character.transform.position);
                    bloodEffect.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Rolls a value in [0,1] with UnityEngine.Random.value. ActionState calls this on each
        /// entry, and CheckAction1 and CheckAction2 compare the result with UseActionRate1.
        /// </summary>
        public void SetActionRandomValue()
        {
            ActionRandomValue = UnityEngine.Random.value;
        }

        /// <summary>
        /// Pull on the Fishing animation event. It relies on Fishing() having already stored
        /// _fishingDirection.
        /// </summary>
        private void FishingHandler()
        {
            // With the boss at (0,0,0), direction (1,0,0) and distance 3, the centre is (3,0,0).
            var position = transform.position + _fishingDirection * _fishingDistance;
            // A separate marker is spawned here from the prefab and sized to _fishingRadius, apart
            // from the persistent _fishingDropEffect.
            var effect = EffectManager.Instance.CreateVFX(_fishingEffectPrefab, position);
            var dropEffect = effect.GetComponent<DropEffectVFX>();
            dropEffect.Setup(_fishingRadius);
            effect.SetActive(true);
            dropEffect.PlayEffect();
            // The cast length is 0, so the sweep does not travel past the fishing point.
            var hitObjects = Physics.SphereCastAll(position, _fishingRadius, _fishingDirection, 0, _attackLayerMask);
            foreach (var hitObject in hitObjects)
            {
                if (hitObject.collider.TryGetComponent<Entity>(out var entity)
                    && entity != _character.Entity
                    && _character.Entity.CheckAttackableEntity(entity))
                {
                    // 吸引
                    var direction = Vector3.Normalize(entity.transform.position - transform.position);
                    // Pulls toward the boss's position at the moment of the event, for
                    // _fishingDuration; the finishing strike later ends this effect.
                    entity.GetComponent<Character>().StateEffect.AddMagnetEffect(_fishingDuration, transform.position, 2f);
                }
            }
        }

        /// <summary>
        /// Normal hit on OnAttack1. With no current target nothing happens, not even the VFX.
        /// </summary>
        private void CharacterAttackHandler()
        {
            if (_npcCharacter.CurrentTarget == null)
                return;

            var origin = transform.position;
            // Facing is reduced to left or right by the sign of the flat direction to the target.
            // Each candidate's angle from that axis must be within _attackRangeAngle.
            var forward = _npcCharacter.CurrentTarget.position.DirectionIgnoreUpAxis(transform.position).x < 0f ? Vector3.left : Vector3.right;
            _attackVFX.Play();
            Collider[] targetsInViewRadius = Physics.OverlapSphere(origin, _attackRadius, _attackLayerMask);
            foreach (var target in targetsInViewRadius)
            {
                var entity = target.GetComponent<Entity>();
                var targetDirection = Vector3.Normalize(target.transform.position - transform.position);
                float targetAngle = targetDirection.GetAngle(forward);
                if (entity != null && entity != _character.Entity && _character.Entity.CheckAttackableEntity(entity)
                    && targetAngle <= _attackRangeAngle)
                {
                    var character = entity.GetComponent<Character>();
                    // Uses the scaled Damage, and unlike the finishing strike it adds no impact or
                    // effect removal.
                    var damageResult = WeaponUtils.GetDamage(Damage, 0, character.DefenceRate);
                    character.TakeDamage(damageResult.Damage, damageResult.IsCriticalHit);
                    var vfxPosition = character.EffectPoint.position;
                    var hitEffect = EffectManager.Instance.CreateVFX(_hitEffectPrefab, vfxPosition);
                    hitEffect.SetActive(true);
                    var particle = hitEffect.GetComponent<ParticleSystem>();
                    float vfxScaleX = targetDirection.x > 0 ? -1 : 1;
                    var scale = particle.transform.localScale;
                    scale.x = 1 * vfxScaleX;
                    particle.transform.localScale = scale;
                    particle.Play();

                    SoundManager.Instance?.PlaySound(_attackSound_1.Key);

                    var bloodEffect = EffectManager.Instance.CreateVFX(EffectManager.Instance.BloodEffect, character.transform.position);
                    bloodEffect.SetActive(true);
                }
            }
        }

        /// <summary>
        /// The red sphere is the melee radius around the boss; the blue one is the pull area along
        /// the last stored fishing direction.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, _attackRadius);
            var origin = transform.position;
            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(origin + _fishingDirection * _fishingDistance, _fishingRadius);
        }

        /// <summary>
        /// ActionState calls this on entry, so the ground marker is cleared whenever the boss
        /// returns to idle.
        /// </summary>
        public void StopVFX()
        {
            _fishingDropEffect.StopEffect();
        }

        /// <summary>
        /// Only starts the animation; damage follows through OnAttack1.
        /// </summary>
        public void Attack1()
        {
            _character.Animation.TriggerAttack1();
        }

        /// <summary>
        /// Starts the ultimate and needs a non-null CurrentTarget, which UltimateState checks
        /// before calling. Storing the direction here fixes where the later pull lands, even if the
        /// target moves.
        /// </summary>
        public void Fishing()
        {
            var origin = transform.position;
            var direction = _npcCharacter.CurrentTarget.position.DirectionIgnoreUpAxis(transform.position);
            _fishingDirection = direction;
            var center = origin + direction * _fishingDistance;
            // Shows where the pull will land before the animation event fires.
            _fishingDropEffect.transform.position = center;
            _fishingDropEffect.PlayEffect();

            _character.Animation.TriggerAttack2();
            _character.Animation.SetFlashColor(_flashColor);
        }

        private void LogMessage(string message)
        {
            if (_debug)
            {
                Debug.Log($"[BossNPC_2]" + message);
            }
        }
    }
}
