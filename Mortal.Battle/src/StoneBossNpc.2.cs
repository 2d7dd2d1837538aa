/*
 * Stone boss combat component: it holds tuning values, rolls the random values the state
 * transitions read, and turns animation events into hits. Attack, Assault and ThrowStone only
 * trigger animations; damage happens later when StoneBossNpcAnimationEvent raises OnAttack1,
 * OnAttack2 or OnAttack3, which Awake subscribes to and OnDestroy unsubscribes from. The melee
 * handler hits targets inside a sphere and an angle limit, the charge handler sphere-casts along
 * the direction Assault fixed, and the throw handler fires both launchers at the target.
 * StartAssault is shared with StoneBossAssaultState, which moves only while it is true.
 */
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    public class StoneBossNpc : MonoBehaviour, IAttackCharacter
    {
        /// <summary>
        /// Both launchers fire together at the target's position in the throw handler.
        /// </summary>
        [SerializeField]
        [Label("拋射武器發射器")]
        private WeaponLauncher _ballLauncher;

        [SerializeField]
        [Label("平射武器發射器")]
        private WeaponLauncher _knifeLauncher;

        [Header("攻擊特效")]
        [SerializeField]
        [Label("一般攻擊")]
        private ParticleSystem _attackVFX;

        [SerializeField]
        [Label("投石煙塵")]
        private ParticleSystem _throwDustVFX;

        [SerializeField]
        [Label("衝刺煙塵1")]
        private ParticleSystem _assaultDustVFX_1;

        [SerializeField]
        [Label("衝刺煙塵2")]
        private ParticleSystem _assaultDustVFX_2;

        [Header("打擊特效")]
        [SerializeField]
        [Label("一般攻擊")]
        private GameObject _hitEffectPrefab;

        [SerializeField]
        [Label("金臂勾")]
        private GameObject _hit2EffectPrefab;

        [Header("聲音")]
        [SerializeField]
        private SoundData _attackSound_1;

        [SerializeField]
        private SoundData _attackSound_2;

        [Header("設定")]
        [SerializeField]
        [Label("衝鋒時間")]
        private float _assaultTime = 2f;

        [SerializeField]
        [Label("衝鋒速度")]
        private float _assaultSpeed = 5f;

        /// <summary>
        /// Overwritten by Assault with the direction to the target; until then the inspector value
        /// is what the gizmo and the charge sweep use.
        /// </summary>
        [SerializeField]
        [Tooltip("衝鋒方向")]
        private Vector3 _assaultDirection = Vector3.zero;

        /// <summary>
        /// Distance of the charge sphere-cast; _assaultWidth below is the radius of the swept
        /// sphere.
        /// </summary>
        [SerializeField]
        [Label("衝鋒攻擊長度")]
        private float _assaultLength = 5f;

        [SerializeField]
        [Label("衝鋒攻擊寬度")]
        private float _assaultWidth = 2f;

        /// <summary>
        /// Upper bound for the angle between the direction to a target and the left or right
        /// facing, used by the melee hit and by ReachTarget.
        /// </summary>
        [SerializeField]
        [Tooltip("攻擊範圍角度")]
        private float _attackRangeAngle = 15f;

        [SerializeField]
        [Label("攻擊傷害")]
        private int _damage = 10;

        [SerializeField]
        [Label("一般攻擊碰撞")]
        private LayerMask _attackLayerMask;

        [SerializeField]
        [Label("衝刺攻擊碰撞")]
        private LayerMask _assaultLayerMask;

        [SerializeField]
        [Tooltip("攻擊半徑")]
        private float _attackRadius = 1f;

        [SerializeField]
        [Label("擊退力量")]
        private float _attackForce = 30f;

        [SerializeField]
        [Label("金臂勾閃爍顏色")]
        private Color _attack2FlashColor = Color.white;

        /// <summary>
        /// Compared with ActionRandomValue: a roll at or below it leads to moving toward the
        /// target, above it to throwing stones, so 0.8 sends about 80% of rolls to melee.
        /// </summary>
        [SerializeField]
        [MinValue(0), MaxValue(1)]
        [Label("近戰動作機率")]
        private float _useActionRate_1 = 0.8f;

        /// <summary>
        /// Compared with AttackRandomValue once in range: at or below picks the normal attack,
        /// above picks the charge, roughly 70/30 with 0.7.
        /// </summary>
        [SerializeField]
        [MinValue(0), MaxValue(1)]
        [Label("普攻機率")]
        private float _useAttackRate = 0.7f;

        [SerializeField]
        private StoneBossNpcAnimationEvent _characterAnimationEvent;

        [SerializeField]
        private bool _debug;

        private Character _character;
        private NpcCharacter _npcCharacter;
        private Vector3 _assaultSize = Vector3.zero;
        private Vector3 _assaultCenter = Vector3.zero;
        /// <summary>
        /// Set by the charge animation event and cleared by StoneBossAssaultState on entry; the
        /// assault state only moves while it is true.
        /// </summary>
        public bool StartAssault { get; set; }

        public float CurrentAssaultTime { get; private set; }

        public float AttackRadius => _attackRadius;
        public float AttackRangeAngle => _attackRangeAngle;
        public float AssaultTime => _assaultTime;
        public float AssaultSpeed => _assaultSpeed;
        public Vector3 AssaultDirection => _assaultDirection;
        public float ActionRandomValue { get; private set; }
        public float AttackRandomValue { get; private set; }
        public float UseActionRate1 => _useActionRate_1;
        public float UseAttackRate => _useAttackRate;

        /// <summary>
        /// Scales base damage by the attack multiplier and rounds up, clamping non-positive results
        /// to 0; e.g. 10 at rate 1.25 gives 12.5, rounded to 13, while rate -0.5 gives -5, returned
        /// as 0.
        /// </summary>
        public int Damage
        {
            get
            {
                int damage = Mathf.CeilToInt(_damage * _character.AttackMultiplier.Rate);
                if (damage <= 0)
                {
                    return 0;
                }
                return damage;
            }
        }

        /// <summary>
        /// Caches the Character and NpcCharacter components the handlers use, then wires the three
        /// animation events to their handlers.
        /// </summary>
        private void Awake()
        {
            _character = GetComponent<Character>();
            _npcCharacter = GetComponent<NpcCharacter>();
            _characterAnimationEvent.OnAttack1 += CharacterAttackHandler;
            _characterAnimationEvent.OnAttack2 += CharacterAttack2Handler;
            _characterAnimationEvent.OnAttack3 += CharacterAttack3Handler;
        }

        private void OnDestroy()
        {
            _characterAnimationEvent.OnAttack1 -= CharacterAttackHandler;
            _characterAnimationEvent.OnAttack2 -= CharacterAttack2Handler;
            _characterAnimationEvent.OnAttack3 -= CharacterAttack3Handler;
        }

        /// <summary>
        /// Runs every frame, but prints only when _debug is set.
        /// </summary>
        private void Update()
        {
            LogMessage($"ActionProcessing: {_npcCharacter.ActionProcessing}");
        }

        /// <summary>
        /// Raised by the third animation event; with no target it does nothing, otherwise both
        /// launchers fire at the target's current position and dust plays.
        /// </summary>
        private void CharacterAttack3Handler()
        {
            if (_npcCharacter.CurrentTarget == null)
            {
                return;
            }

            _ballLauncher.Launch(_npcCharacter.CurrentTarget.position, 1f);
            _knifeLauncher.Launch(_npcCharacter.CurrentTarget.position, 1f);
            _throwDustVFX.Play();
        }

        public void SetCurrentAssaultTime(float time)
        {
            CurrentAssaultTime = time;
        }

        public void SetAttackRandomValue()
        {
            // Random.value lies in 0..1, the same range the rate fields are limited to, so a rate
            // of 1 always passes the <= check.
            AttackRandomValue = Random.value;
        }

        public void SetActionRandomValue()
        {
            ActionRandomValue = Random.value;
        }

        public void PlayDustVFX_1()
        {
            _assaultDustVFX_1.Play();
        }

        public void PlayDustVFX_2()
        {
            _assaultDustVFX_2.Play();
        }

        /// <summary>
        /// Raised by the second animation event. It first sets StartAssault so the assault state
        /// begins moving, then sweeps a sphere of radius _assaultWidth along _assaultDirection for
        /// _assaultLength and hits each attackable entity other than itself, stunning it for one
        /// second rather than knocking it back.
        /// </summary>
        private void CharacterAttack2Handler()
        {
            StartAssault = true;
            PlayDustVFX_1();
            var hits = Physics.SphereCastAll(transform.position, _assaultWidth, _assaultDirection, _assaultLength, _assaultLayerMask);
            foreach (var hit in hits)
            {
                if (hit.collider.TryGetComponent(out Entity entity) && entity != _character.Entity && _character.Entity.CheckAttackableEntity(entity))
                {
                    var dir = Vector3.Normalize(entity.transform.position - transform.position);
                    var target = entity.GetComponent<Character>();
                    var damageResult = WeaponUtils.GetDamage(Damage, 0, target.DefenceRate);
                    target.TakeDamage(damageResult.Damage, damageResult.IsCriticalHit);
                    target.StateEffect.AddStiffEffect(1f);
                    var point = target.EffectPoint.position;
                    var vfx = EffectManager.Instance.CreateVFX(_hit2EffectPrefab, point);
                    vfx.SetActive(true);
                    var effect = vfx.GetComponent<ParticleSystem>();
                    // Mirrors the hit effect: targets on the positive x side get scale -1, all
                    // others 1.
                    var scale = dir.x > 0 ? -1 : 1;
                    var tempScale = effect.transform.localScale;
                    tempScale.x = 1 * scale;
                    effect.transform.localScale = tempScale;
                    effect.Play();
                    // Plays once per target hit, so several targets in one sweep play it several
                    // times.
                    SoundManager.Instance?.PlaySound(_attackSound_2.Key);
                }
            }
        }

        /// <summary>
        /// Raised by the first animation event. Facing is reduced to left or right by the target's
        /// side; each collider in _attackRadius is then damaged and knocked back only if it is an
        /// attackable entity other than itself within _attackRangeAngle of that facing.
        /// </summary>
        private void CharacterAttackHandler()
        {
            if (_npcCharacter.CurrentTarget == null)
            {
                return;
            }

            var fromPos = transform.position;
            var frontDir = _npcCharacter.CurrentTarget.position.DirectionIgnoreUpAxis(transform.position).x < 0 ? Vector3.left : Vector3.right;
            _attackVFX.Play();
            var hits = Physics.OverlapSphere(fromPos, _attackRadius, _attackLayerMask);
            foreach (var hit in hits)
            {
                var entity = hit.GetComponent<Entity>();
                var dir = Vector3.Normalize(hit.transform.position - transform.position);
                var angle = dir.GetAngle(frontDir);
                if (entity != null
                    && entity != _character.Entity
                    && _character.Entity.CheckAttackableEntity(entity)
                    && angle <= _attackRangeAngle)
                {
                    var target = entity.GetComponent<Character>();
                    var damageResult = WeaponUtils.GetDamage(Damage, 0, target.DefenceRate);
                    target.TakeDamage(damageResult.Damage, damageResult.IsCriticalHit);
                    target.AddImpact(dir, _attackForce);
                    var point = target.EffectPoint.position;
                    var vfx = EffectManager.Instance.CreateVFX(_hitEffectPrefab, point);
                    vfx.SetActive(true);
                    var effect = vfx.GetComponent<ParticleSystem>();
                    var scale = dir.x > 0 ? -1 : 1;
                    var tempScale = effect.transform.localScale;
                    tempScale.x = 1 * scale;
                    effect.transform.localScale = tempScale;
                    effect.Play();
                    SoundManager.Instance?.PlaySound(_attackSound_1.Key);
                    EffectManager.Instance.CreateVFX(EffectManager.Instance.BloodEffect, target.transform.position).SetActive(true);
                }

                // Checked for every collider regardless of the entity test: a weapon that may
                // attack this character's entity type and can attack has Change called on it.
                var weapon = hit.GetComponent<Weapon>();
                var attackableWeapon = hit.GetComponent<IAttackableWeapon>();
                if (weapon != null && attackableWeapon != null && weapon.CanAttackEntity(_character.Entity.CurrentType) && attackableWeapon.CanAttack)
                {
                    attackableWeapon.Change();
                }
            }
        }

        /// <summary>
        /// Red sphere shows the melee radius; blue line and sphere show the end of the charge
        /// sweep.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            // Draw an attackRadius sized wire sphere at the transforms position
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, _attackRadius);

            var from = transform.position;
            Gizmos.color = Color.blue;
            Gizmos.DrawLine(from, from + _assaultDirection * _assaultLength);
            Gizmos.DrawWireSphere(from + _assaultDirection * _assaultLength, _assaultWidth);
        }

        public void Attack()
        {
            _character.Animation.TriggerAttack1();
        }

        /// <summary>
        /// Shows a localized line with ShowDialog, then fixes the charge direction from the target
        /// direction, which stays fixed for the whole charge even if the target moves. The vector
        /// is normalised before y is zeroed and not renormalised afterward, so it is shorter than 1
        /// when the target direction had height.
        /// </summary>
        public void Assault()
        {
            var s = LocalizationManager.Instance.LocaleResolver.GetString("BattleDialog/Stone_001");
            _npcCharacter.ShowDialog(s, 2);
            var dir = _npcCharacter.GetTargetDirection().normalized;
            _assaultDirection = new Vector3(dir.x, 0, dir.z);
            _character.Animation.TriggerAttack2();
            _character.Animation.SetFlashColor(_attack2FlashColor);
        }

        public void ThrowStone()
        {
            _character.Animation.TriggerAttack3();
        }

        /// <summary>
        /// Adds a fixed prefix to each message and logs only while _debug is on.
        /// </summary>
        private void LogMessage(string message)
        {
            if (_debug)
            {
                Debug.Log($"[StoneBossNPC]{message}");
            }
        }
    }
}
