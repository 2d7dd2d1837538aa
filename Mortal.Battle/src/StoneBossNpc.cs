/*
 * A stone boss NPC with three attacks: a melee strike in a narrow arc, a straight charge, and a
 * thrown volley. Each public method (Attack1, Assault, ThrowStone) only starts an animation. The
 * hits happen later, when the animation event component raises OnAttack1/2/3 into the handlers
 * wired in Awake. The class also stores random rolls and charge settings that
 * StoneBossStateTransition reads to choose the next action. Damage scales the base damage by the
 * character's attack multiplier.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    public class StoneBossNpc : MonoBehaviour, IAttackCharacter
    {
        [SerializeField, Label("拋射武器發射器")]
        private WeaponLauncher _ballLauncher;

        [SerializeField, Label("平射武器發射器")]
        private WeaponLauncher _knifeLauncher;

        [Header("攻擊特效")]
        [SerializeField, Label("一般攻擊")]
        private ParticleSystem _attackVFX;

        [SerializeField, Label("投石煙塵")]
        private ParticleSystem _throwDustVFX;

        [SerializeField, Label("衝刺煙塵1")]
        private ParticleSystem _assaultDustVFX_1;

        [SerializeField, Label("衝刺煙塵2")]
        private ParticleSystem _assaultDustVFX_2;

        [Header("打擊特效")]
        [SerializeField, Label("一般攻擊")]
        private GameObject _hitEffectPrefab;
        [SerializeField, Label("金臂勾")]
        private GameObject _hit2EffectPrefab;

        [Header("聲音")]
        [SerializeField] private Core.SoundData _attackSound_1;
        [SerializeField] private Core.SoundData _attackSound_2;

        [Header("設定")]
        [SerializeField, Label("衝鋒時間")]
        private float _assaultTime = 2f;

        [SerializeField, Label("衝鋒速度")]
        private float _assaultSpeed = 5f;

        [SerializeField, Tooltip("衝鋒方向")]
        private Vector3 _assaultDirection = Vector3.zero;

        [SerializeField, Label("衝鋒攻擊長度")]
        private float _assaultLength = 5f;

        [SerializeField, Label("衝鋒攻擊寬度")]
        private float _assaultWidth = 2f;

        [SerializeField, Tooltip("攻擊範圍角度")]
        private float _attackRangeAngle = 15f;

        [SerializeField, Label("攻擊傷害")]
        private int _damage = 10;

        [SerializeField, Label("一般攻擊碰撞")]
        private LayerMask _attackLayerMask = default;

        [SerializeField, Label("衝刺攻擊碰撞")]
        private LayerMask _assaultLayerMask = default;

        [SerializeField, Tooltip("攻擊半徑")]
        private float _attackRadius = 1f;

        [SerializeField, Label("擊退力量")]
        private float _attackForce = 30f;

        [SerializeField, Label("金臂勾閃爍顏色")]
        private Color _attack2FlashColor = Color.white;

        /// <summary>
        /// StoneBossStateTransition compares ActionRandomValue against this. A roll at or below it
        /// takes the move-to-melee path, and anything higher takes the throw, so 0.8 gives melee
        /// about four times in five.
        /// </summary>
        [SerializeField, Label("近戰動作機率"), MinValue(0), MaxValue(1)]
        private float _useActionRate_1 = 0.8f;

        /// <summary>
        /// A roll at or below this picks the normal attack once in reach, and anything higher picks
        /// the charge. For example, a roll of 0.65 attacks and 0.85 charges at 0.7.
        /// </summary>
        [SerializeField, Label("普攻機率"), MinValue(0), MaxValue(1)]
        private float _useAttackRate = 0.7f;

        [SerializeField]
        private StoneBossNpcAnimationEvent _characterAnimationEvent;

        [SerializeField]
        private bool _debug = false;

        private Vector3 _assaultSize = Vector3.zero;
        private Vector3 _assaultCenter = Vector3.zero;
        private Character _character;
        private NpcCharacter _npcCharacter;

        /// <summary>
        /// 開始衝刺
        /// </summary>
        public bool StartAssault { get; set; }

        /// <summary>
        /// 目前衝刺持續時間
        /// </summary>
        public float CurrentAssaultTime { get; private set; }

        /// <summary>
        /// 攻擊半徑
        /// </summary>
        public float AttackRadius => _attackRadius;

        /// <summary>
        /// 攻擊範圍角度
        /// </summary>
        public float AttackRangeAngle => _attackRangeAngle;

        /// <summary>
        /// 衝刺持續時間
        /// </summary>
        public float AssaultTime => _assaultTime;

        /// <summary>
        /// 衝刺速度
        /// </summary>
        public float AssaultSpeed => _assaultSpeed;

        /// <summary>
        /// 衝刺方向
        /// </summary>
        public Vector3 AssaultDirection => _assaultDirection;

        /// <summary>
        /// 動作數值
        /// </summary>
        public float ActionRandomValue { get; private set; }

        /// <summary>
        /// 普攻數值
        /// </summary>
        public float AttackRandomValue { get; private set; }

        /// <summary>
        /// 近戰動作機率
        /// </summary>
        public float UseActionRate1 => _useActionRate_1;

        /// <summary>
        /// 普攻機率
        /// </summary>
        public float UseAttackRate => _useAttackRate;

        /// <summary>
        /// 傷害
        /// </summary>
        public int Damage
        {
            get
            {
                // The result is rounded up and then clamped at zero. For example, 10 × 1.25 = 12.5
                // becomes 13, and a rate of 0 or less gives 0.
                var attack = Mathf.CeilToInt(_damage * _character.AttackMultiplier.Rate);
                if (attack <= 0)
                    return 0;
                return attack;
            }
        }

        private void Awake()
        {
            // Both components must be on the same GameObject, because Damage, the handlers and
            // Update dereference them without checks.
            _character = GetComponent<Character>();
            _npcCharacter = GetComponent<NpcCharacter>();
            _characterAnimationEvent.OnAttack1 += CharacterAttackHandler;
            _characterAnimationEvent.OnAttack2 += CharacterAttack2Handler;
            _characterAnimationEvent.OnAttack3 += CharacterAttack3Handler;
        }

        private void OnDestroy()
        {
            // Unsubscribing stops the animation event object from calling handlers on a destroyed
            // boss.
            _characterAnimationEvent.OnAttack1 -= CharacterAttackHandler;
            _characterAnimationEvent.OnAttack2 -= CharacterAttack2Handler;
            _characterAnimationEvent.OnAttack3 -= CharacterAttack3Handler;
        }

        private void Update()
        {
            LogMessage($"ActionProcessing: {_npcCharacter.ActionProcessing}");
        }

        private void CharacterAttack3Handler()
        {
            // Without a target there is nothing to aim at, so the throw frame does nothing.
            if (_npcCharacter.CurrentTarget == null)
                return;

            // Both launchers aim at the target's position at the moment of the animation event,
            // not at the moment ThrowStone was called.
            _ballLauncher.Launch(_npcCharacter.CurrentTarget.position, 1);
            _knifeLauncher.Launch(_npcCharacter.CurrentTarget.position, 1);
            _throwDustVFX.Play();
        }

        public void SetCurrentAssaultTime(float time) => CurrentAssaultTime = time;

        /// <summary>
        /// Random.value is in [0, 1], the same range as the rates it is compared against.
        /// </summary>
        public void SetAttackRandomValue() => AttackRandomValue = Random.value;

        public void SetActionRandomValue() => ActionRandomValue = Random.value;

        public void PlayDustVFX_1() => _assaultDustVFX_1.Play();

        public void PlayDustVFX_2() => _assaultDustVFX_2.Play();

        private void CharacterAttack2Handler()
        {
            StartAssault = true;
            PlayDustVFX_1();

            // The sphere of radius _assaultWidth is swept from the boss along _assaultDirection
            // for _assaultLength. This collects every collider on the assault layer mask along the
            // charge path in one call, at the moment the animation event fires.
            var hits = Physics.SphereCastAll(transform.position, _assaultWidth, _assaultDirection, _assaultLength, _assaultLayerMask);
            foreach (var hit in hits)
            {
                // Colliders without an Entity, the boss itself, and entities the boss may not
                // attack are skipped.
                if (!hit.collider.TryGetComponent<Entity>(out var entity))
                    continue;
                if (entity == _character.Entity)
                    continue;
                if (!_character.Entity.CheckAttackableEntity(entity))
                    continue;

                // Here the direction is only used to mirror the hit effect. The charge applies
                // stiffness rather than the knockback the melee strike uses.
                var direction = Vector3.Normalize(entity.transform.position - transform.position);
                var enemy = entity.GetComponent<Character>();
                // The critical chance is passed as 0, and the target's defence is applied inside
                // WeaponUtils.GetDamage.
                var damage = WeaponUtils.GetDamage(Damage, 0.0f, enemy.DefenceRate);
                enemy.TakeDamage(damage.Damage, damage.IsCriticalHit);
                enemy.StateEffect.AddStiffEffect(1);

                var center = enemy.EffectPoint.position;
                var hitEffect = EffectManager.Instance.CreateVFX(_hit2EffectPrefab, center);
                hitEffect.SetActive(true);
                var vfx = hitEffect.GetComponent<ParticleSystem>();
                // The effect is mirrored toward the boss. A target to the right (x > 0) gets x
                // scale -1, otherwise +1. This also resets any other x scale magnitude to 1.
                var d = direction.x > 0f ? -1f : 1f;
                var sc = vfx.transform.localScale;
                sc.x = 1f * d;
                vfx.transform.localScale = sc;
                vfx.Play();

                // The sound plays once per damaged entity. It is skipped when no SoundManager
                // instance exists.
                Core.SoundManager.Instance?.PlaySound(_attackSound_2.Key);
            }
        }

        private void CharacterAttackHandler()
        {
            if (_npcCharacter.CurrentTarget == null)
                return;

            var center = transform.position;
            // Facing is reduced to pure left or right from the sign of the target's horizontal
            // offset. The arc check below is measured against that axis.
            var forwardDirection = _npcCharacter.CurrentTarget.position.DirectionIgnoreUpAxis(transform.position).x < 0
                ? Vector3.left
                : Vector3.right;

            _attackVFX.Play();
            // Every collider on the attack mask within _attackRadius is gathered. The entity
            // branch and the weapon branch below test each one independently.
            var colliders = Physics.OverlapSphere(center, _attackRadius, _attackLayerMask);
            foreach (var collider in colliders)
            {
                // This may be null. A collider without an Entity can still go through the weapon
                // branch.
                var entity = collider.GetComponent<Entity>();
                
                var direction = Vector3.Normalize(collider.transform.position - transform.position);
                // The angle between the direction to the collider and the facing axis must not
                // exceed _attackRangeAngle, so only colliders on the facing side are damaged.
                var angle =Vector3Extensions.GetAngle(direction, forwardDirection);

                // 攻擊實體
                if (entity != null
                    && entity != _character.Entity
                    && _character.Entity.CheckAttackableEntity(entity)
                    && angle <= _attackRangeAngle)
                {
                    var enemy = entity.GetComponent<Character>();
                    var damage = WeaponUtils.GetDamage(Damage, 0.0f, enemy.DefenceRate);
                    enemy.TakeDamage(damage.Damage, damage.IsCriticalHit);
                    enemy.AddImpact(direction, _attackForce);

                    var hitPos = enemy.EffectPoint.position;
                    var hitEffect = EffectManager.Instance.CreateVFX(_hitEffectPrefab, hitPos);
                    hitEffect.SetActive(true);
                    var vfx = hitEffect.GetComponent<ParticleSystem>();
                    var d = direction.x > 0f ? -1f : 1f;
                    var sc = vfx.transform.localScale;
                    sc.x = 1f * d;
                    vfx.transform.localScale = sc;
                    vfx.Play();

                    Core.SoundManager.Instance?.PlaySound(_attackSound_1.Key);
                    // The blood effect is placed at the enemy's transform, while the hit effect
                    // above uses its EffectPoint.
                    EffectManager.Instance.CreateVFX(EffectManager.Instance.BloodEffect, enemy.transform.position).SetActive(true);
                }
                
                // 轉換武器狀態
                var weapon = collider.GetComponent<Weapon>();
                // This branch has no angle check, so any qualifying weapon inside the radius is
                // changed even if it is behind the boss.
                var attackableWeapon = collider.GetComponent<IAttackableWeapon>();
                if (weapon != null
                    && attackableWeapon != null
                    && weapon.CanAttackEntity(_character.Entity.CurrentType)
                    && attackableWeapon.CanAttack)
                {
                    attackableWeapon.Change();
                }
            }
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            // Red shows the melee radius. Blue shows where the charge sweep ends; with the default
            // zero direction both blue shapes sit on the boss.
            Gizmos.DrawWireSphere(transform.position, _attackRadius);

            var start = transform.position;
            Gizmos.color = Color.blue;
            Gizmos.DrawLine(start, start + _assaultDirection * _assaultLength);
            Gizmos.DrawWireSphere(start + _assaultDirection * _assaultLength, _assaultWidth);
        }

        /// <summary>
        /// Damage is dealt later, in CharacterAttackHandler, when the animation raises OnAttack1.
        /// </summary>
        public void Attack1()
        {
            _character.Animation.TriggerAttack1();
        }

        public void Assault()
        {
            var message = Core.LocalizationManager.Instance.LocaleResolver.GetString("BattleDialog/Stone_001");
            _npcCharacter.ShowDialog(message, 2);

            // The vertical part is dropped after normalising, so the charge sweep stays
            // horizontal. It has to be set here, before the Attack2 animation event runs the
            // sweep.
            var d = _npcCharacter.GetTargetDirection().normalized;
            _assaultDirection = new Vector3(d.x, 0, d.z);

            _character.Animation.TriggerAttack2();
            _character.Animation.SetFlashColor(_attack2FlashColor);
        }

        public void ThrowStone()
        {
            // The volley itself is launched from CharacterAttack3Handler when the animation raises
            // OnAttack3.
            _character.Animation.TriggerAttack3();
        }

        private void LogMessage(string message)
        {
            // Messages are printed only when _debug is ticked, so Update's per-frame log is silent
            // otherwise.
            if (_debug)
            {
                Debug.Log($"[StoneBossNPC]{message}");
            }
        }
    }
}
