/*
 * Runs a melee skill that faces left or right, strikes in a capsule in front of itself, and
 * scatters DropItemType.銀兩 drops. Init flips the body by the sign of direction.x and sets
 * _direction to plus or minus X. Attack sweeps a capsule from the skill's position along
 * _direction. For each Character it hits, it rolls damage with a critical chance, drops
 * _enemyDropCount items at the target and knocks the target away. Intro plays the entrance effect,
 * and Action1 drops _dropMoneyCount items at the skill's own position.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;
using Mortal.Core;
using LegendOfMortalAccessibilityMod;
namespace Mortal.Battle
{
    public class SkillGirl9 : BattleSkillController
    {
        [Header("物件參考")]
        [SerializeField, Label("施放點")]
        private Transform _castPoint;

        [Header("角色特效")]
        [SerializeField, Label("進場特效")]
        private DropEffectVFX _castVFX;
        [SerializeField, Label("金錢標")]
        private ParticleSystem _moneyAttackParticle;

        [Header("攻擊特效")]
        [SerializeField, Label("打擊特效1")]
        private GameObject _hitVFX_1;
        #region 設定
        [Header("技能設定")]
        [SerializeField, Label("傷害"), MinValue(0)]
        private int _damage = 5;
        [SerializeField, Label("爆擊率")]
        private float _criticalRate = 0.5f;
        [SerializeField, Label("掉落數量")]
        private int _dropMoneyCount = 5;
        [SerializeField, Label("攻擊敵人掉落")]
        private int _enemyDropCount = 2;
        [SerializeField, Label("掉落範圍")]
        private float _dropRadius = 3f;
        [SerializeField, Label("掉落力道")]
        private float _dropForce = 3f;
        [SerializeField, Label("擊退力量")]
        private float _attackForce = 30;

        [Header("施放範圍")]
        [SerializeField, Label("攻擊半徑"), MinValue(0)]
        private float _castRadius = 5f;
        [SerializeField, Label("攻擊方向")]
        Vector3 _direction = Vector3.zero;
        [SerializeField, Label("攻擊距離")]
        private float _castDistance = 1f;
        private Vector3 _castCenter;
        #endregion

        #region 音效
        [Header("音效")]
        [SerializeField, Label("打擊")]
        private SoundData _hitSoundVFX_1;
        #endregion

        private void OnDrawGizmosSelected()
        {
            // 畫出攻擊方向
            Gizmos.color = Color.red;
            Vector3 start = _castPoint.position;
            Vector3 end = start + _direction * _castDistance;
            Gizmos.DrawLine(start, end);
            Gizmos.DrawWireSphere(start, _castRadius);
        }

        private void SetCastTransform()
        {
            Vector3 center = transform.position;
            center += _direction * _castDistance;
            _castCenter = center;
        }

        public override IEnumerator Init(Vector3 direction)
        {
            yield return base.Init(direction);
            Vector3 v = _body.localScale;
            //判斷攻擊方向，翻轉角色
            float scaleValue = 1f;
            // Only the sign of x matters, and x of exactly zero counts as facing right. For
            // example, direction (-0.3,0,1) gives scale -1 and _direction (-1,0,0).
            if (direction.x >= 0)
            {
                scaleValue = 1f;
            } else {
                scaleValue = -1f;
            }
            v.x = scaleValue;
            _body.localScale = v;
            _direction = new Vector3(scaleValue, 0, 0);

        }

        public override IEnumerator Intro()
        {
            _castVFX.PlayEffect();
            yield return null;
        }

        public override IEnumerator Attack()
        {
            SetCastTransform();
            Vector3 start = transform.position;
            Vector3 end = start + _direction * _castDistance;
            // The capsule ends are transform.position and that point moved _castDistance along
            // _direction. With the defaults facing left, that is (0,0,0) to (-1,0,0) with radius
            // 5.
            Collider[] cols = Physics.OverlapCapsule(start, end, _castRadius, (int)_layerMask);
            if (cols.Length > 0)
            {
                // Plays once per Attack whenever anything on the mask overlaps, even if no
                // collider has a Character.
                Mortal.Core.SoundManager.Instance?.PlaySound(_hitSoundVFX_1.Key);
                foreach (var col in cols)
                {
                    Character character = col.GetComponent<Character>();
                    if (character != null)
                    {
                        GameObject vfx = EffectManager.Instance.CreateVFX(_hitVFX_1, character.EffectPoint.position);
                        vfx.SetActive(true);
                        vfx.GetComponent<ParticleSystem>().Play();
                        // Rolled again for each target, so each hit Character gets its own damage
                        // value and critical flag.
                        WeaponDamageResult result = WeaponUtils.GetDamage(_damage, _criticalRate);
                        // Keep this Begin and End pair wrapped tightly around the TakeDamage call
                        // alone.
                        AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
                        character.TakeDamage(result.Damage, result.IsCriticalHit);
                        AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
                        //銀兩
                        for (int i = 0; i < _enemyDropCount; i++)
                        {
                            DropItemPool.GetFromPool(DropItemType.銀兩).Setup(character.EffectPoint.position, Quaternion.identity, _dropRadius, _dropForce);
                        }

                        // The push points from the skill out to the collider. The vector is
                        // normalized, so only _attackForce sets the strength.
                        var dir = Vector3.Normalize(col.transform.position - transform.position);
                        character.AddImpact(dir, _attackForce);
                        // Yields once per hit Character, so N targets are handled over N frames.
                        yield return null;
                    }
                }
            }
        }

        public override IEnumerator Action1()
        {
            _moneyAttackParticle.Play();

            Vector3 start = transform.position;
            for (int i = 0; i < _dropMoneyCount; i++)
            {
                // These drops spawn at the skill's own position, not at a target. They use the
                // same _dropRadius and _dropForce as the per-hit drops.
                DropItemPool.GetFromPool(DropItemType.銀兩).Setup(start, Quaternion.identity, _dropRadius, _dropForce);
            }
            yield return null;
        }
    }
}
