/*
 * Runs a boss NPC's combat through two attacks, a close melee strike and a two-stage fishing
 * ultimate, each started from a public method and resolved when the matching animation event
 * fires. Attack() triggers the first attack animation, whose event runs CharacterAttackHandler.
 * Fishing() aims at the current target, shows a landing indicator and triggers the second
 * animation, whose events run FishingHandler to pull targets in and then FinishingAttackHandler to
 * hit everything nearby. _fishingDirection is shared state: Fishing() writes it, and
 * FishingHandler and the gizmo read it, so Fishing() must run first for the pull to land toward
 * the target.
 */
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;
namespace Mortal.Battle
{
    public class BossNpc_02 : MonoBehaviour, IAttackCharacter, IMeleeCharacter
    {
        [Header("攻擊特效")]
        [SerializeField, Label("一般攻擊")] private ParticleSystem _attackVFX;
        [SerializeField, Label("煙塵")] private ParticleSystem _dustVFX;
        [SerializeField, Label("釣魚攻擊")] private ParticleSystem _fishingAttackVFX;
        [Header("打擊特效")]
        [SerializeField, Label("一般攻擊")] private GameObject _hitEffectPrefab;
        [SerializeField, Label("釣魚攻擊")] private GameObject _fishingEffectPrefab;
        [SerializeField, Label("釣魚範圍落點")] private DropEffectVFX _fishingDropEffect;
        [Header("聲音")]
        [SerializeField] private SoundData _attackSound_1;
        [SerializeField] private SoundData _fishSound_1;
        [Header("設定")]
        [SerializeField, Label("攻擊範圍角度")] private float _attackRangeAngle = 15f;
        [SerializeField, Label("攻擊傷害")] private int _damage = 10;

        [SerializeField, Label("絕招傷害")] private int _damage_2 = 80;
        [SerializeField, Label("一般攻擊碰撞")] private LayerMask _attackLayerMask;
        [SerializeField, Label("攻擊半徑")] private float _attackRadius = 1f;
        [SerializeField, Label("釣魚攻擊半徑")] private float _fishingAttackRadius = 1f;
        [SerializeField, Label("釣魚方向")] private Vector3 _fishingDirection = Vector3.zero;
        [SerializeField, Label("釣魚半徑")] private float _fishingRadius = 1f;
        [SerializeField, Label("釣魚距離")] private float _fishingDistance = 1f;
        [SerializeField, Label("釣魚吸引時間")] private float _fishingDuration = 1f;
        [SerializeField, Label("擊退力量")] private float _attackForce = 30f;
        [SerializeField, Label("閃爍顏色")] private Color _flashColor = Color.white;
        /// <summary>
        /// Threshold for ActionRandomValue: values at or below it choose the approach-and-attack
        /// route and values above it choose the fishing ultimate, so 0.8 gives roughly an 80/20
        /// split.
        /// </summary>
        [SerializeField, Label("近戰動作機率"), MinValue(0), MaxValue(1)] private float _useActionRate_1 = 0.8f;
        [SerializeField] private BossNpc_02_AnimationEvent _characterAnimationEvent;
        private Character _character;
        private NpcCharacter _npcCharacter;

        [SerializeField] private bool _debug;

        private Vector3 _assaultSize = Vector3.zero;

        public float AttackRadius => _attackRadius;
        public float AttackRangeAngle => _attackRangeAngle;
        /// <summary>
        /// Rerolled by SetActionRandomValue each time the action state is entered, then compared
        /// with UseActionRate1 by the state transitions.
        /// </summary>
        public float ActionRandomValue { get; private set; }
        public float UseActionRate1 => _useActionRate_1;

        /// <summary>
        /// Scales the base damage by the character's attack multiplier and rounds up, e.g. 10 ×
        /// 1.25 = 12.5 gives 13; a zero or negative product is clamped to 0, so a negative
        /// multiplier never yields negative damage.
        /// </summary>
        public int Damage
        {
            get
            {
                int damage = Mathf.CeilToInt(_damage * _character.AttackMultiplier.Rate);
                if (damage <= 0)
                    return 0;

                return damage;
            }
        }

        /// <summary>
        /// Uses the same rounding and clamp as Damage on the finishing-hit base value, e.g. 80 ×
        /// 0.5 = 40.
        /// </summary>
        public int Damage_2
        {
            get
            {
                int damage = Mathf.CeilToInt(_damage_2 * _character.AttackMultiplier.Rate);
                if (damage <= 0)
                    return 0;

                return damage;
            }
        }

        /// <summary>
        /// Caches sibling components and wires the three animation events to their handlers. The
        /// drop indicator is sized to _fishingRadius only here, so this class does not resize it if
        /// that field changes later.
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
        /// Unsubscribes because the animation event component holds delegates to this instance;
        /// without this, a later event could call handlers on a destroyed boss.
        /// </summary>
        private void OnDestroy()
        {
            _characterAnimationEvent.OnAttack1 -= CharacterAttackHandler;
            _characterAnimationEvent.Fishing -= FishingHandler;
            _characterAnimationEvent.OnAttack2 -= FinishingAttackHandler;
        }

        private void Update()
        {
            // Output appears only when _debug is set, but the message string is still built every
            // frame.
            LogMessage($"ActionProcessing: {_npcCharacter.ActionProcessing}");
        }

        /// <summary>
        /// Second stage of the ultimate. It hides the indicator, then hits every attackable entity
        /// within _fishingAttackRadius around the boss with Damage_2 and knockback. Unlike the
        /// normal attack, it applies no angle filter, and it ends the Magnet effect that
        /// FishingHandler applied.
        /// </summary>
        private void FinishingAttackHandler()
        {
            // Stopped before the target check so the indicator disappears even when the target was
            // lost during the animation.
            _fishingDropEffect.StopEffect();
            if (_npcCharacter.CurrentTarget == null)
                return;

            _dustVFX.Play();

            var point = transform.position;
            // Reduces the target direction to pure left or right by the sign of x; for example, a
            // target whose direction has negative x gives Vector3.left.
            var dir = _npcCharacter.CurrentTarget.position.DirectionIgnoreUpAxis(transform.position).x < 0 ? Vector3.left : Vector3.right;

            _fishingAttackVFX.Play();

            foreach (var col in Physics.OverlapSphere(point, _fishingAttackRadius, _attackLayerMask))
            {
                var target = col.GetComponent<Entity>();
                var hitDir = Vector3.Normalize(col.transform.position - transform.position);
                var angle = hitDir.GetAngle(dir);
                // Colliders without an Entity, and the boss's own entity, are skipped.
                if (target == null || target == _character.Entity)
                    continue;

                if (!_character.Entity.CheckAttackableEntity(target))
                    continue;

                var targetCharacter = target.GetComponent<Character>();

                var result = WeaponUtils.GetDamage(Damage_2, 0, targetCharacter.DefenceRate);

                targetCharacter.TakeDamage(result.Damage, result.IsCriticalHit);

                // Pushes the target straight away from the boss's centre with _attackForce, then
                // ends the Magnet pull started in FishingHandler.
                targetCharacter.AddImpact(hitDir, _attackForce);
                targetCharacter.StateEffect.FinishEffect(StateEffectType.Magnet);

                var hitPoint = targetCharacter.EffectPoint.position;

                var vfx = EffectManager.Instance.CreateVFX(_hitEffectPrefab, hitPoint);
                vfx.SetActive(true);

                var effect = vfx.GetComponent<ParticleSystem>();
                //特效方向控制
                var effectDir = hitDir.x > 0 ? -1f : 1f;
                var scale = effect.transform.localScale;
                scale.x = 1f * effectDir;
                effect.transform.localScale = scale;
                effect.Play();

                SoundManager.Instance?.PlaySound(_attackSound_1.Key);

                EffectManager.Instance.CreateVFX(EffectManager.Instance.BloodEffect, targetCharacter.transform.position).SetActive(true);
            }

        }

        public void SetActionRandomValue()
        {
            // Random.value lies in [0, 1], and CheckAction1 and CheckAction2 split that range at
            // one threshold, so exactly one of them holds for each roll.
            ActionRandomValue = UnityEngine.Random.value;
        }

        /// <summary>
        /// First stage of the ultimate. It spawns the pull effect at the aimed point and gives
        /// every attackable entity within _fishingRadius of that point a Magnet effect toward the
        /// boss. The point comes from _fishingDirection as last set by Fishing(); with the
        /// serialized zero default, it falls on the boss itself.
        /// </summary>
        private void FishingHandler()
        {
            //執行範圍 //用方向計算是往面向對面
            var point = transform.position + _fishingDirection * _fishingDistance;

            var effectGo = EffectManager.Instance.CreateVFX(_fishingEffectPrefab, point);
            var effect = effectGo.GetComponent<DropEffectVFX>();
            effect.Setup(_fishingRadius);
            effectGo.SetActive(true);
            effect.PlayEffect();
            // With a cast distance of 0, the hits are the colliders already overlapping the sphere
            // at point.
            var rayCastHits = Physics.SphereCastAll(point, _fishingRadius, _fishingDirection, 0f, _attackLayerMask);

            foreach (var hit in rayCastHits)
            {
                if (hit.collider.TryGetComponent<Entity>(out var hitEntity) && hitEntity != _character.Entity)
                {
                    if (!_character.Entity.CheckAttackableEntity(hitEntity))
                        continue;

                    var pullDir = Vector3.Normalize(hitEntity.transform.position - transform.position);
                    var hitCharacter = hitEntity.GetComponent<Character>();
                    // Targets are pulled for _fishingDuration toward the position the boss had
                    // when this event fired; FinishingAttackHandler ends the effect early on
                    // anyone it hits.
                    hitCharacter.StateEffect.AddMagnetEffect(_fishingDuration, transform.position, 2f);
                }
            }

        }

        /// <summary>
        /// Resolves the normal attack. It hits attackable entities within _attackRadius whose
        /// direction from the boss lies within _attackRangeAngle of the left/right axis facing the
        /// target, dealing Damage without knockback.
        /// </summary>
        private void CharacterAttackHandler()
        {
            if (_npcCharacter.CurrentTarget == null)
                return;

            var point = transform.position;
            var dir = _npcCharacter.CurrentTarget.position.DirectionIgnoreUpAxis(transform.position).x < 0 ? Vector3.left : Vector3.right;

            _attackVFX.Play();

            foreach (var col in Physics.OverlapSphere(point, _attackRadius, _attackLayerMask))
            {
                var target = col.GetComponent<Entity>();
                var hitDir = Vector3.Normalize(col.transform.position - transform.position);
                var angle = hitDir.GetAngle(dir);
                if (target == null || target == _character.Entity)
                    continue;

                if (!_character.Entity.CheckAttackableEntity(target))
                    continue;

                // A target lying exactly along dir gives angle 0; one behind the boss or far off
                // the horizontal axis is rejected even when it is inside the radius.
                if (angle > _attackRangeAngle)
                    continue;

                var targetCharacter = target.GetComponent<Character>();

                var result = WeaponUtils.GetDamage(Damage, 0, targetCharacter.DefenceRate);
                targetCharacter.TakeDamage(result.Damage, result.IsCriticalHit);

                var hitPoint = targetCharacter.EffectPoint.position;

                var vfx = EffectManager.Instance.CreateVFX(_hitEffectPrefab, hitPoint);
                vfx.SetActive(true);

                var effect = vfx.GetComponent<ParticleSystem>();
                //特效方向控制
                var effectDir = hitDir.x > 0 ? -1f : 1f;
                var scale = effect.transform.localScale;
                scale.x = 1f * effectDir;
                effect.transform.localScale = scale;

                effect.Play();

                SoundManager.Instance?.PlaySound(_attackSound_1.Key);

                EffectManager.Instance.CreateVFX(EffectManager.Instance.BloodEffect, targetCharacter.transform.position).SetActive(true);
            }
        }

        /// <summary>
        /// Red marks the normal attack radius around the boss. Blue marks the fishing area along
        /// the current _fishingDirection, which outside play is the serialized value.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, _attackRadius);

            var pos = transform.position;
            Gizmos.color = Color.blue;

            Gizmos.DrawWireSphere(pos + _fishingDirection * _fishingDistance, _fishingRadius);
        }

        /// <summary>
        /// Called on entering the action state so the indicator is hidden whenever the boss goes
        /// back to choosing an action.
        /// </summary>
        public void StopVFX()
        {
            _fishingDropEffect.StopEffect();
        }

        public void Attack()
        {
            _character.Animation.TriggerAttack1();
        }

        /// <summary>
        /// Requires a current target, and the ultimate state calls it only after checking for one.
        /// It stores the aim in _fishingDirection for FishingHandler, moves the indicator
        /// _fishingDistance along it and starts the second attack animation.
        /// </summary>
        public void Fishing()
        {
            var pos = transform.position;
            var direction = _npcCharacter.CurrentTarget.position.DirectionIgnoreUpAxis(transform.position);
            _fishingDirection = direction;
            var point = pos + direction * _fishingDistance;
            _fishingDropEffect.transform.position = point;
            _fishingDropEffect.PlayEffect();
            _character.Animation.TriggerAttack2();
            _character.Animation.SetFlashColor(_flashColor);
        }

        private void LogMessage(string message)
        {
            if (_debug)
                Debug.Log($"[BossNPC_2]{message}");
        }
    }
}
