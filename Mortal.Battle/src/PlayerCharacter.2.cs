/*
 * Drives the player's battle actions. Handlers subscribed in Awake react to animation events and
 * perform the melee, flat and arcing shots, the talk pulse, two area special attacks, a timed
 * shield and a push-back block. The CanX checks compare current mana with each configured cost,
 * and the time properties scale the configured seconds by Time.timeScale. Awake fetches the
 * Character, CharacterMana, PlayerController and CharacterHealth components from the same
 * GameObject, and Start later sets up the weapons and radius effects. OnDestroy removes every
 * subscription Awake added and stops the shield coroutine.
 */
using System;
using System.Collections;
using LegendOfMortalAccessibilityMod;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Rendering;

namespace Mortal.Battle
{
    public class PlayerCharacter : MonoBehaviour, IMeleeCharacter
    {
        [SerializeField]
        [LabelAttribute("衝刺消耗氣力")]
        private int _costDodge = 25;

        [SerializeField]
        [LabelAttribute("衝刺時間")]
        private float _maxDashSeconds = 1f;

        [SerializeField]
        [LabelAttribute("近戰消耗氣力")]
        private int _costAttack1 = 10;

        [SerializeField]
        [LabelAttribute("近戰攻擊時間")]
        private float _meleeAttackSeconds = 1f;

        /// <summary>
        /// SetActionSpeed sums this collection to get the speed it passes to the character
        /// animation.
        /// </summary>
        [SerializeField]
        private Mortal.Core.StatConvertCollectionData _actionSpeed;

        [SerializeField]
        [LabelAttribute("攻擊範圍角度")]
        private float _attackRangeAngle = 15f;

        [SerializeField]
        [LabelAttribute("攻擊半徑")]
        private float _attackRadius = 1f;

        [SerializeField]
        private PlayerAnimationEvent _animationEvent;

        [HeaderAttribute("近戰")]
        [SerializeField]
        private WarriorWeapon _warriorWeapon;

        [HeaderAttribute("平射")]
        [SerializeField]
        private RangerWeapon _rangerWeapon;

        [SerializeField]
        [LabelAttribute("平射消耗氣力")]
        private int _costAttack2 = 10;

        [SerializeField]
        [LabelAttribute("平射攻擊時間")]
        private float _rangerAttackSeconds = 1f;

        [HeaderAttribute("拋射")]
        [SerializeField]
        private HunterWeapon _hunterWeapon;

        [SerializeField]
        [LabelAttribute("拋射消耗氣力")]
        private int _costAttack3 = 10;

        [SerializeField]
        [LabelAttribute("拋射攻擊時間")]
        private float _hunterAttackSeconds = 1f;

        [SerializeField]
        [LabelAttribute("拋射偵測角度")]
        private float _hunterSearchAngle = 75f;

        [SerializeField]
        [LabelAttribute("拋射偵測半徑")]
        private float _hunterSearchRadius = 10f;

        /// <summary>
        /// Start sizes this effect to _hunterSearchRadius.
        /// </summary>
        [SerializeField]
        [LabelAttribute("拋射偵測特效")]
        private DropEffectVFX _hunterRadiusVFX;

        [SerializeField]
        [LabelAttribute("集氣特效")]
        private ParticleSystem _chargeVFX;

        [HeaderAttribute("嘴攻")]
        [SerializeField]
        [LabelAttribute("嘴攻消耗氣力")]
        private int _costTalk = 20;

        [SerializeField]
        [LabelAttribute("嘴攻範圍半徑")]
        private float _talkRadius = 5f;

        /// <summary>
        /// Start sizes this effect to _talkRadius, so both values describe the same area.
        /// </summary>
        [SerializeField]
        [LabelAttribute("嘴攻範圍特效")]
        private DropEffectVFX _talkRadiusVFX;

        [SerializeField]
        [LabelAttribute("嘴攻粒子")]
        private ParticleSystem _talkParticleVFX;

        /// <summary>
        /// Limits which colliders TalkHandler's sphere overlap can find.
        /// </summary>
        [SerializeField]
        [LabelAttribute("嘴功碰撞層級")]
        private LayerMask _talkLayerMask;

        [SerializeField]
        [LabelAttribute("攻擊煙塵1")]
        private ParticleSystem _attackDustVFX_1;

        [SerializeField]
        [LabelAttribute("聚氣")]
        private ParticleSystem _chargeVFX_2;

        [SerializeField]
        [LabelAttribute("刀光1")]
        private ParticleSystem _bladeVFX_1;

        [SerializeField]
        [LabelAttribute("刀光2")]
        private ParticleSystem _bladeVFX_2;

        [HeaderAttribute("奮力一擊")]
        [SerializeField]
        [LabelAttribute("傷害")]
        private int _specialAttackDamage = 50;

        /// <summary>
        /// Passed unchanged to WeaponUtils.GetDamage as the critical chance for both special attack
        /// handlers.
        /// </summary>
        [SerializeField]
        [LabelAttribute("爆擊率")]
        private float _specialAttackCritical = 0.3f;

        /// <summary>
        /// This layer mask, the radius and the angle below are shared by SpecialAttack1_Handler and
        /// SpecialAttack2_Handler.
        /// </summary>
        [SerializeField]
        [LabelAttribute("碰撞層級")]
        private LayerMask _specialAttackLayer;

        [SerializeField]
        [LabelAttribute("攻擊半徑")]
        private float _specialAttackRadius = 2f;

        [SerializeField]
        [LabelAttribute("打擊特效")]
        private GameObject _specialAttackHitVFX;

        [SerializeField]
        [LabelAttribute("攻擊角度")]
        private float _specialAttackAngle = 90f;

        [HeaderAttribute("護體氣罩")]
        [SerializeField]
        [LabelAttribute("特效")]
        private ParticleSystem _shieldVFX_1;

        /// <summary>
        /// Total shield time. The last 3 seconds show _shieldVFX_2, so the default of 5 gives 2
        /// seconds of _shieldVFX_1 followed by 3 seconds of fade.
        /// </summary>
        [SerializeField]
        [LabelAttribute("持續時間")]
        private float _shieldDuration = 5f;

        [SerializeField]
        [LabelAttribute("淡化消失")]
        private ParticleSystem _shieldVFX_2;

        [HeaderAttribute("防禦")]
        [SerializeField]
        [LabelAttribute("碰撞層級")]
        private LayerMask _blockLayer;

        [SerializeField]
        [LabelAttribute("打擊特效")]
        private GameObject _blockHitVFX;

        [SerializeField]
        [LabelAttribute("半徑")]
        private float _blockRadius = 1f;

        [SerializeField]
        [LabelAttribute("角度")]
        private float _blockAngle = 90f;

        /// <summary>
        /// Handed to AddImpact as the push strength. The block applies no damage.
        /// </summary>
        [SerializeField]
        [LabelAttribute("擊退力道")]
        private float _blockForce = 1f;

        [SerializeField]
        [LabelAttribute("發動特效")]
        private ParticleSystem _blockCastVFX;

        [SerializeField]
        [LabelAttribute("煙塵特效1")]
        private ParticleSystem _blockDustVFX_1;

        [SerializeField]
        [LabelAttribute("煙塵特效2")]
        private ParticleSystem _blockDustVFX_2;

        [HeaderAttribute("聲音")]
        [SerializeField]
        private SoundData _hurtSoundData;

        [SerializeField]
        private SoundData _dashSoundData;

        private float _currentDashTime;

        private Character _character;

        private CharacterMana _characterMana;

        private PlayerController _playerController;

        /// <summary>
        /// Kept so that OnDestroy can stop the running shield. Only the most recent handle is
        /// stored.
        /// </summary>
        private Coroutine _shieldSkillCoroutine;

        /// <summary>
        /// Proxies the Character's flag rather than holding its own state. AnimationEndHandler
        /// clears it when the animation signals its end.
        /// </summary>
        public bool ActionProcessing
        {
            get => _character.ActionProcessing;
            set => _character.ActionProcessing = value;
        }

        /// <summary>
        /// This flag, the trigger flags and the dash direction are only stored here; other
        /// components set and read them.
        /// </summary>
        public bool IsDash { get; set; }

        public bool TriggerSpecialAttack1 { get; set; }

        public bool TriggerShield { get; set; }

        public bool TriggerBlock { get; set; }

        public Vector3 DashDirection { get; set; }

        /// <summary>
        /// Configured seconds multiplied by the current Time.timeScale: 1 second at a timeScale of
        /// 0.5 yields 0.5. The three attack durations below follow the same rule.
        /// </summary>
        public float MaxDashSeconds => _maxDashSeconds * Time.timeScale;

        public float MeleeAttackSeconds => _meleeAttackSeconds * Time.timeScale;

        public float RangerAttackSeconds => _rangerAttackSeconds * Time.timeScale;

        public float HunterAttackSeconds => _hunterAttackSeconds * Time.timeScale;

        public int CostDodge => _costDodge;

        public int CostAttack1 => _costAttack1;

        public int CostAttack2 => _costAttack2;

        public int CostAttack3 => _costAttack3;

        public int CostTalk => _costTalk;

        public CharacterHealth Health { get; private set; }

        public CharacterMana Mana => _characterMana;

        public PlayerController Controller => _playerController;

        public Character Character => _character;

        public SoundData DashSound => _dashSoundData;

        public float AttackRadius => _attackRadius;

        public float AttackRangeAngle => _attackRangeAngle;

        public Vector3 CurrentDirection { get; set; }

        /// <summary>
        /// The component lookups come first because the OnTakeDamage subscription needs _character.
        /// Each += here has a matching -= in OnDestroy.
        /// </summary>
        private void Awake()
        {
            _character = GetComponent<Character>();
            _playerController = GetComponent<PlayerController>();
            _characterMana = GetComponent<CharacterMana>();
            Health = GetComponent<CharacterHealth>();
            _character.OnTakeDamage += TakeDamageHandler;
            _animationEvent.OnAttack1 += Attack1Handler;
            _animationEvent.OnAttack2 += Attack2Handler;
            _animationEvent.OnAttack3 += Attack3Handler;
            _animationEvent.OnTalk += TalkHandler;
            _animationEvent.OnEnd += AnimationEndHandler;
            _animationEvent.OnSpecialAttack1 += SpecialAttack1_Handler;
            _animationEvent.OnSpecialAttack2 += SpecialAttack2_Handler;
            _animationEvent.OnShield += Shield_Handler;
            _animationEvent.OnBlock += Block_Handler;
        }

        /// <summary>
        /// Hits every attackable entity inside _specialAttackRadius that lies within
        /// _specialAttackAngle of the facing side. Damage scales with the character's attack
        /// multiplier. The accessibility Begin and End calls bracket all TakeDamage calls and must
        /// stay paired.
        /// </summary>
        private void SpecialAttack1_Handler()
        {
            AccessibilityRuntime.BeginRealtimePlayerDamage();
            _bladeVFX_1.Play();
            Vector3 characterPosition = base.transform.position;
            Vector3 forward = characterPosition;
            // A point 5 units along x from the character, offset by RootScaleX, so its position
            // relative to the character reflects facing.
            forward.x += _character.Animation.RootScaleX * 5f;
            // Only the x sign of the direction between the two points matters. It collapses facing
            // to Vector3.right or Vector3.left, and zero counts as right.
            Vector3 forwardTarget = ((Vector3Extensions.DirectionIgnoreUpAxis(forward, base.transform.position).x >= 0f) ? Vector3.right : Vector3.left);
            // Collects every collider in the layer mask within the radius, whatever its direction.
            // The loop filters by facing.
            Collider[] array = UnityEngine.Physics.OverlapSphere(characterPosition, (float)_specialAttackRadius, (int)_specialAttackLayer);
            for (int i = 0; i < array.Length; i++)
            {
                Component obj = array[i];
                Entity component = obj.GetComponent<Entity>();
                Vector3 abilityAttackDirection = Vector3.Normalize(obj.transform.position - base.transform.position);
                float angle = Vector3Extensions.GetAngle(abilityAttackDirection, forwardTarget);
                // Skips colliders without an Entity, the player's own entity, entities the player
                // cannot attack, and targets whose angle from the facing exceeds
                // _specialAttackAngle (90 by default).
                if (!(component != null) || !(component != _character.Entity) || !_character.Entity.CheckAttackableEntity(component) || !((angle <= (float)_specialAttackAngle)))
                {
                    continue;
                }
                Character component2 = component.GetComponent<Character>();
                // The base damage is rounded up after scaling. With the default 50 and a
                // multiplier rate of 1.1, CeilToInt(55.0) gives 55 before GetDamage applies the
                // critical chance and the target's defence rate.
                WeaponDamageResult damage = WeaponUtils.GetDamage(Mathf.CeilToInt((float)(_specialAttackDamage) * _character.AttackMultiplier.Rate), _specialAttackCritical, component2.DefenceRate);
                component2.TakeDamage(damage.Damage, damage.IsCriticalHit);
                EffectManager.Instance.PlayVFX(_specialAttackHitVFX, component2.EffectPoint.position, abilityAttackDirection);
            }
            AccessibilityRuntime.EndRealtimePlayerDamage();
        }

        /// <summary>
        /// Uses the same radius, layer, angle, damage and critical values as
        /// SpecialAttack1_Handler. Only the effects played at the start differ.
        /// </summary>
        private void SpecialAttack2_Handler()
        {
            AccessibilityRuntime.BeginRealtimePlayerDamage();
            _attackDustVFX_1.Play();
            _bladeVFX_2.Play();
            Vector3 characterPosition = base.transform.position;
            Vector3 forward = characterPosition;
            forward.x += _character.Animation.RootScaleX * 5f;
            Vector3 forwardTarget = ((Vector3Extensions.DirectionIgnoreUpAxis(forward, base.transform.position).x >= 0f) ? Vector3.right : Vector3.left);
            Collider[] array = UnityEngine.Physics.OverlapSphere(characterPosition, (float)_specialAttackRadius, (int)_specialAttackLayer);
            for (int i = 0; i < array.Length; i++)
            {
                Component obj = array[i];
                Entity component = obj.GetComponent<Entity>();
                Vector3 abilityAttackDirection = Vector3.Normalize(obj.transform.position - base.transform.position);
                float angle = Vector3Extensions.GetAngle(abilityAttackDirection, forwardTarget);
                if (!(component != null) || !(component != _character.Entity) || !_character.Entity.CheckAttackableEntity(component) || !((angle <= (float)_specialAttackAngle)))
                {
                    continue;
                }
                Character component2 = component.GetComponent<Character>();
                WeaponDamageResult damage = WeaponUtils.GetDamage(Mathf.CeilToInt((float)(_specialAttackDamage) * _character.AttackMultiplier.Rate), _specialAttackCritical, component2.DefenceRate);
                component2.TakeDamage(damage.Damage, damage.IsCriticalHit);
                EffectManager.Instance.PlayVFX(_specialAttackHitVFX, component2.EffectPoint.position, abilityAttackDirection);
            }
            AccessibilityRuntime.EndRealtimePlayerDamage();
        }

        /// <summary>
        /// Mirrors Awake's subscriptions so that the animation event component and Character keep
        /// no references to a destroyed player.
        /// </summary>
        private void OnDestroy()
        {
            _character.OnTakeDamage -= TakeDamageHandler;
            _animationEvent.OnAttack1 -= Attack1Handler;
            _animationEvent.OnAttack2 -= Attack2Handler;
            _animationEvent.OnAttack3 -= Attack3Handler;
            _animationEvent.OnTalk -= TalkHandler;
            _animationEvent.OnEnd -= AnimationEndHandler;
            _animationEvent.OnSpecialAttack1 -= SpecialAttack1_Handler;
            _animationEvent.OnSpecialAttack2 -= SpecialAttack2_Handler;
            _animationEvent.OnShield -= Shield_Handler;
            _animationEvent.OnBlock -= Block_Handler;
            if (_shieldSkillCoroutine != null)
            {
                StopCoroutine(_shieldSkillCoroutine);
            }
        }

        /// <summary>
        /// Runs after Awake, so _character is already set when the warrior weapon receives it.
        /// </summary>
        private void Start()
        {
            _warriorWeapon.Setup(this, _character);
            _rangerWeapon.Setup();
            _hunterWeapon.Setup();
            _hunterRadiusVFX.Setup(_hunterSearchRadius);
            _talkRadiusVFX.Setup(_talkRadius);
        }

        /// <summary>
        /// Editor-only visual of the talk radius while the object is selected.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            Gizmos.DrawWireSphere(base.transform.position, (float)_talkRadius);
        }

        /// <summary>
        /// Each trigger starts a new shield coroutine and overwrites the stored handle.
        /// </summary>
        private void Shield_Handler()
        {
            _shieldSkillCoroutine = StartCoroutine(StartShieldSkill());
        }

        /// <summary>
        /// Pushes attackable entities in front of the player away from it with _blockForce. It uses
        /// the same facing test as the special attacks but with the block radius, layer and angle.
        /// </summary>
        private void Block_Handler()
        {
            _blockCastVFX.Play();
            _blockDustVFX_1.Play();
            _blockDustVFX_2.Play();
            Vector3 characterPosition = base.transform.position;
            Vector3 forward = characterPosition;
            forward.x += _character.Animation.RootScaleX * 5f;
            Collider[] array = UnityEngine.Physics.OverlapSphere(characterPosition, (float)_blockRadius, (int)_blockLayer);
            for (int i = 0; i < array.Length; i++)
            {
                Component component = array[i];
                Entity component2 = component.GetComponent<Entity>();
                // The facing vector does not depend on the collider, so it is the same on every
                // iteration.
                Vector3 forwardTarget = ((Vector3Extensions.DirectionIgnoreUpAxis(forward, base.transform.position).x >= 0f) ? Vector3.right : Vector3.left);
                Vector3 abilityBlockDirection = Vector3.Normalize(component.transform.position - base.transform.position);
                float angle = Vector3Extensions.GetAngle(abilityBlockDirection, forwardTarget);
                if (component2 != null && component2 != _character.Entity && _character.Entity.CheckAttackableEntity(component2) && angle <= (float)_blockAngle)
                {
                    Character component3 = component2.GetComponent<Character>();
                    // The push direction runs from the player to the target, so targets are pushed
                    // away rather than pulled in.
                    component3.AddImpact(abilityBlockDirection, _blockForce);
                    EffectManager.Instance.PlayVFX(_blockHitVFX, component3.EffectPoint.position, abilityBlockDirection);
                }
            }
        }

        /// <summary>
        /// Releases the action lock that ActionProcessing forwards to Character, letting the next
        /// action start.
        /// </summary>
        private void AnimationEndHandler()
        {
            ActionProcessing = false;
        }

        /// <summary>
        /// Reads the current summary of _actionSpeed each time it is called, so stat changes apply
        /// only when this runs again.
        /// </summary>
        public void SetActionSpeed()
        {
            float speed = _actionSpeed.GetSummary();
            _character.Animation.SetActionSpeed(speed);
        }

        /// <summary>
        /// The warrior weapon receives a direction computed from the facing point, not a world
        /// position.
        /// </summary>
        private void Attack1Handler()
        {
            Vector3 characterPosition = base.transform.position;
            Vector3 forward = characterPosition;
            forward.x += _character.Animation.RootScaleX * 5f;
            Vector3 target = Vector3Extensions.DirectionIgnoreUpAxis(forward, base.transform.position);
            _warriorWeapon.Attack(target);
        }

        /// <summary>
        /// The ranger weapon receives the facing point itself, 5 units along x, as its target
        /// together with a value of 1.
        /// </summary>
        private void Attack2Handler()
        {
            Vector3 characterPosition = base.transform.position;
            Vector3 forward = characterPosition;
            forward.x += _character.Animation.RootScaleX * 5f;
            _rangerWeapon.Attack(forward, 1f);
        }

        /// <summary>
        /// Fires the arcing shot only at an attackable entity found within _hunterSearchRadius and
        /// _hunterSearchAngle of the facing x direction. If nothing is found, no shot is fired.
        /// </summary>
        private void Attack3Handler()
        {
            Vector3 forwardDirection = new Vector3(Character.Animation.RootScaleX, 0f, 0f);

            bool condition(RaycastHit castHit)
            {
                Entity component = castHit.collider.GetComponent<Entity>();
                return component != null && Character.Entity.CheckAttackableEntity(component);
            }

            Vector3 detectPosition = _character.transform.position;
            // Starts the detection half a unit above the character's origin.
            detectPosition.y += 0.5f;
            // The local condition rejects hits without an Entity and hits the player cannot
            // attack, so walls or allies inside the cone are not chosen.
            bool hit = PhysicsUtils.AngleRaycastDetection(detectPosition, forwardDirection, _hunterSearchRadius, _hunterSearchAngle, out var hitResult, condition);
            if (!hit)
            {
                return;
            }
            // Aims at the hit collider's transform position rather than at the exact ray hit
            // point.
            Vector3 target = hitResult.collider.transform.position;
            _hunterWeapon.Attack(target, 1f);
        }

        /// <summary>
        /// Sets the detection timer to its maximum on every DetectPlayer found within _talkRadius
        /// on _talkLayerMask. Colliders without that component are ignored.
        /// </summary>
        private void TalkHandler()
        {
            Collider[] array = UnityEngine.Physics.OverlapSphere(base.transform.position, (float)_talkRadius, (int)_talkLayerMask);
            if (array.Length != 0)
            {
                Collider[] array2 = array;
                foreach (Collider collider in array2)
                {
                    DetectPlayer component = collider.GetComponent<DetectPlayer>();
                    if (component != null)
                    {
                        component.SetDetectTimeToMax();
                    }
                }
            }
        }

        /// <summary>
        /// Every damage event shakes the camera at strength 1, whatever the amount of damage.
        /// </summary>
        private void TakeDamageHandler()
        {
            CameraShake.Instance.Shake(1f);
        }

        /// <summary>
        /// Raises the music low-pass to 90 over 100, holds it for 1 second, then fades it back to 0
        /// over 2000. The values are passed as given to SoundManager.FadeMusicLowPass.
        /// </summary>
        private IEnumerator FadeMusicLowpass()
        {
            int fadeIn = 100;
            int fadeOut = 2000;
            float lowPassWaitSeconds = 1f;
            SoundManager.Instance.FadeMusicLowPass(90, fadeIn);
            yield return new WaitForSeconds(lowPassWaitSeconds);
            SoundManager.Instance.FadeMusicLowPass(0, fadeOut);
        }

        private void Update()
        {
        }

        /// <summary>
        /// The mana checks only compare and never deduct. Equality passes, so 25 mana allows a
        /// dodge costing 25 while 24 does not.
        /// </summary>
        public bool CanDodge()
        {
            return Mana.CurrentMana >= _costDodge;
        }

        public bool CanAttack1()
        {
            return Mana.CurrentMana >= _costAttack1;
        }

        public bool CanAttack2()
        {
            return Mana.CurrentMana >= _costAttack2;
        }

        public bool CanAttack3()
        {
            return Mana.CurrentMana >= _costAttack3;
        }

        public bool CanTalk()
        {
            return Mana.CurrentMana >= _costTalk;
        }

        public void PlayTalkVFX()
        {
            _talkParticleVFX.Play();
            _talkRadiusVFX.PlayEffect();
        }

        public void PlayCharge2_VFX()
        {
            _chargeVFX_2.Play();
        }

        public void StartChargeVFX()
        {
            _chargeVFX.Play();
        }

        /// <summary>
        /// Guarded by isPlaying so that calling it every frame while not charging does nothing.
        /// </summary>
        public void StopChargeVFX()
        {
            if (_chargeVFX.isPlaying)
            {
                _chargeVFX.Stop();
            }
        }

        public void StartHunterRadiusVFX()
        {
        }

        public void StopHunterRadiusVFX()
        {
        }

        /// <summary>
        /// Sets Ignore on the character for the whole shield time and clears it only after both
        /// waits. With the default 5 seconds, that means 2 seconds with the first effect, then 3
        /// seconds with the fade effect.
        /// </summary>
        private IEnumerator StartShieldSkill()
        {
            float finalDuration = 3f;
            float waitSeconds = _shieldDuration - finalDuration;
            _shieldVFX_1.Play();
            _character.Ignore = true;
            yield return new WaitForSeconds(waitSeconds);
            _shieldVFX_1.Stop();
            _shieldVFX_2.Play();
            yield return new WaitForSeconds(finalDuration);
            _shieldVFX_2.Stop();
            _character.Ignore = false;
        }
    }
}
