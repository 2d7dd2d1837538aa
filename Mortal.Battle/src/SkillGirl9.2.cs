/*
 * A skill that strikes a capsule in front of the caster, and knocks money drops out of each
 * character it hits. Init turns the body to match the sign of the given direction's x component.
 * It stores that sign in _direction, which Attack and the editor gizmo use to extend the strike
 * from the caster along the x axis. Intro only plays the entry effect. Attack handles damage,
 * critical rolls, coin drops and knockback, and yields a frame after each character it damages.
 */
using System.Collections;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    public class SkillGirl9 : BattleSkillController
    {
        [Header("物件參考")]
        [SerializeField]
        [Label("施放點")]
        private Transform _castPoint;

        [Header("角色特效")]
        [SerializeField]
        [Label("進場特效")]
        private DropEffectVFX _castVFX;
        [SerializeField]
        [Label("金錢標")]
        private ParticleSystem _moneyAttackParticle;

        [Header("攻擊特效")]
        [SerializeField]
        [Label("打擊特效1")]
        private GameObject _hitVFX_1;

        [Header("音效")]
        [SerializeField]
        [Label("打擊")]
        private SoundData _hitSoundVFX_1;

        [Header("技能設定")]
        [SerializeField]
        [Label("傷害")]
        [MinValue(0)]
        private int _damage = 5;
        [SerializeField]
        [Label("爆擊率")]
        private float _criticalRate = 0.5f;
        [SerializeField]
        [Label("掉落數量")]
        private int _dropMoneyCount = 5;
        [SerializeField]
        [Label("攻擊敵人掉落")]
        private int _enemyDropCount = 2;
        [SerializeField]
        [Label("掉落範圍")]
        private float _dropRadius = 3f;
        [SerializeField]
        [Label("掉落力道")]
        private float _dropForce = 3f;
        [SerializeField]
        [Label("擊退力量")]
        private float _attackForce = 30;


        [Header("施放範圍")]
        [SerializeField]
        [Label("攻擊半徑")]
        [MinValue(0)]
        private float _castRadius = 5f;
        [SerializeField]
        [Label("攻擊方向")]
        private Vector3 _direction = Vector3.zero;
        [SerializeField]
        [Label("攻擊距離")]
        private float _castDistance = 1f;

        private Vector3 _castCenter;

        void OnDrawGizmosSelected()
        {
            // 繪製攻擊判定區域
            Gizmos.color = Color.red;

            // The gizmo starts at _castPoint, while Attack starts its capsule at this object's
            // transform, so the drawing lines up with the strike when the cast point sits on the
            // transform.
            Vector3 p1 = _castPoint.position;
            Vector3 p2 = p1 + _direction * _castDistance;

            // 畫線
            Gizmos.DrawLine(p1, p2);

            // 畫圓（起點）
            Gizmos.DrawWireSphere(p1, _castRadius);
        }

        public override IEnumerator Init(Vector3 direction)
        {
            // The base setup runs to completion before the facing is applied.
            yield return base.Init(direction);

            var scale = _body.localScale;
            // Only the sign of direction.x counts: -0.3 gives -1 (face left), while 0 or any
            // positive value gives 1 (face right).
            scale.x = direction.x >= 0 ? 1 : -1;
            _body.localScale = scale;
            // Storing the facing as a unit x vector makes _castDistance a purely horizontal reach
            // in Attack.
            _direction = new Vector3(scale.x, 0, 0);
        }
        public override IEnumerator Intro()
        {
            _castVFX.PlayEffect();

            yield return null;
        }
        public override IEnumerator Attack()
        {
            // Sets _castCenter to the point _castDistance ahead; the overlap test below builds its
            // own endpoints from the transform.
            SetCastTransform();

            var center = transform.position;
            var p2 = center + _direction * _castDistance;

            // With _direction (1,0,0), _castDistance 1 and _castRadius 5, the capsule covers
            // everything within 5 units of the segment from the caster to one unit to its right,
            // limited to _layerMask.
            Collider[] hitColliders = Physics.OverlapCapsule(center, p2, _castRadius, (int)_layerMask);
            if (hitColliders.Length > 0)
            {
                // One hit sound per cast whenever anything overlaps, even if none of the colliders
                // carries a Character.
                SoundManager.Instance?.PlaySound(_hitSoundVFX_1.Key);

                // Each collider is handled on its own, so a character is processed once for every
                // overlapping collider whose object returns it.
                foreach (var hitCollider in hitColliders)
                {
                    Character targetCharacter = hitCollider.GetComponent<Character>();
                    if (targetCharacter != null)
                    {
                        var hitVFX = EffectManager.Instance.CreateVFX(_hitVFX_1, targetCharacter.EffectPoint.position);
                        hitVFX.SetActive(true);
                        hitVFX.GetComponent<ParticleSystem>().Play();

                        // The damage and critical flag returned here go straight into TakeDamage.
                        var weaponResult = WeaponUtils.GetDamage(_damage, _criticalRate, 0f);
                        targetCharacter.TakeDamage(weaponResult.Damage, weaponResult.IsCriticalHit);

                        for (int i = 0; i < _enemyDropCount; i++)
                        {
                            DropItemPool
                                .GetFromPool(DropItemType.銀兩)
                                .Setup(targetCharacter.EffectPoint.position, Quaternion.identity, _dropRadius, _dropForce);
                        }

                        // Knockback pushes from the caster's position toward the struck collider's
                        // own transform.
                        var dirToImpact = (hitCollider.transform.position - transform.position).normalized;
                        targetCharacter.AddImpact(dirToImpact, _attackForce);

                        // Yielding after each damaged character spreads the hits over frames;
                        // colliders without a Character are passed without waiting.
                        yield return null;
                    }
                }
            }
        }

        void SetCastTransform()
        {
            Vector3 newPos = transform.position;
            newPos += _direction * _castDistance;
            _castCenter = newPos;
        }

    }
}
