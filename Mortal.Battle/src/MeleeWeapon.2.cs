/*
 * Makes an instant melee strike around the owning character, with damage that grows with each
 * swing. Attack(Vector3) collects colliders on _laymask within the owner's AttackRadius and keeps
 * attackable entities inside a left or right cone of AttackRangeAngle. For each one it applies
 * damage, hit and blood effects, sound, optional knockback and, for player attacks, maxes the
 * target's detection. Character and MeleeCharacter must be assigned before Attack is called, and
 * ResetAttackCount restarts the combo bonus.
 */
using UnityEngine;
using LegendOfMortalAccessibilityMod;
using Mortal.Core;
using NaughtyAttributes;

namespace Mortal.Battle
{
    // 近戰武器
    public class MeleeWeapon : Weapon
    {
        /// <summary>
        /// Flat damage added per earlier swing since the last ResetAttackCount.
        /// </summary>
        [SerializeField, Header("設定"), Label("連擊提升傷害")] int _addDamage;
        [SerializeField] SoundData _attackSound;
        [SerializeField, Header("特效")] GameObject _attackEffectPrefab;
        [SerializeField] LayerMask _laymask = 0;

        private IWeaponDamageStat _damageStat;
        private IWeaponEffectStat _effectStat;
        private IMeleeForceStat _meleeForceStat;
        private SpriteRenderer _spriteRenderer;
        protected Vector3 _direction;
        private int _attackCount = 0;

        public Character Character { get; set; }
        public IMeleeCharacter MeleeCharacter { get; set; }

        protected override void OnAwake()
        {
            base.OnAwake();
            _spriteRenderer = GetComponentInChildren<SpriteRenderer>(true);
            _damageStat = GetComponent<IWeaponDamageStat>();
            _effectStat = GetComponent<IWeaponEffectStat>();
            _meleeForceStat = GetComponent<IMeleeForceStat>();
        }

        public void ResetAttackCount()
        {
            _attackCount = 0;
        }

        public override void Attack(Vector3 target)
        {
            AccessibilityRuntime.MarkRealtimePlayerDamageSourceIfActive(this);
            AccessibilityRuntime.BeginRealtimePlayerDamageIfPlayerMeleeWeapon(this);
            Vector3 origin = Character.transform.position;
            // Facing comes from the sign of target.x alone, not from the target's position
            // relative to the character.
            Vector3 direction = target.x < 0 ? Vector3.left : Vector3.right;
            var colliders = Physics.OverlapSphere(origin, MeleeCharacter.AttackRadius, _laymask);
            foreach (var collider in colliders)
            {
                Component component = collider;
                Entity entity = component.GetComponent<Entity>();
                // Direction is measured from the weapon's own position, while the search sphere is
                // centred on the character.
                Vector3 attackDirection = (component.transform.position - transform.position).normalized;
                float angle = attackDirection.GetAngle(direction);
                if (entity != null && entity != Character.Entity && Character.Entity.CheckAttackableEntity(entity) && angle <= MeleeCharacter.AttackRangeAngle)
                {
                    Character target_ = entity.GetComponent<Character>();
                    // Uses the owner's AttackMultiplier, not DamageMultiplier. With base 10, rate
                    // 1 and _addDamage 3, the third swing (count 2) deals 16 before defence and
                    // crit.
                    int damage = Mathf.CeilToInt(_damageStat.Damage * Character.AttackMultiplier.Rate);
                    int addDamage = _addDamage * _attackCount;
                    int totalDamage = damage + addDamage;
                    WeaponDamageResult damageResult = GetDamage(totalDamage, _damageStat.CriticalRate, target_.DefenceRate);
                    target_.TakeDamage(damageResult.Damage, damageResult.IsCriticalHit);

                    Vector3 position = target_.EffectPoint.position;
                    GameObject effectPrefab = EffectManager.Instance.CreateVFX(_attackEffectPrefab, position);
                    effectPrefab.SetActive(true);

                    var particleSystem = effectPrefab.GetComponent<ParticleSystem>();
                    float direction1 = attackDirection.x > 0 ? -1f : 1f;
                    Vector3 scale = particleSystem.transform.localScale;
                    scale.x = 1.0f * direction1;
                    particleSystem.transform.localScale = scale;
                    particleSystem.Play();

                    // Sound plays once per target hit, so several targets play it several times.
                    SoundManager.Instance?.PlaySound(_attackSound.Key);
                    Vector3 bloodPosition = target_.transform.position;
                    EffectManager.Instance.CreateVFX(EffectManager.Instance.BloodEffect, bloodPosition).SetActive(true);

                    if (_meleeForceStat != null)
                    {
                        target_.AddImpact(attackDirection, _meleeForceStat.Force);
                    }

                    if (Character.Entity.CurrentType == EntityType.Player)
                    {
                        DetectPlayer dectPlayer = entity.GetComponent<DetectPlayer>();
                        if (dectPlayer != null)
                        {
                            dectPlayer.SetDetectTimeToMax();
                        }
                    }

                }

            }
            // Increases once per swing, even when nothing was hit.
            _attackCount += 1;
            AccessibilityRuntime.EndRealtimePlayerDamageIfPlayerMeleeWeapon(this);
        }
    }

}
