/*
 * Adds poison and paralysis buildup to the target after each action result, but only on rounds
 * that are a multiple of _rounds. Targets already at minimum health are skipped. The effect rolls
 * _dice_1 six-sided dice and adds the roll only to the paralysis amount. The poison amount is
 * always the flat _poison value. The work sits between param.UI.Cast and CastFinish: optional VFX,
 * a shake, then the two buildups.
 */
using NaughtyAttributes;
using UnityEngine;
using System.Collections;
using Mortal.Core;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/攻擊/每回合賦予狀態累積值", fileName = "C_Attack_006")]
    public class C_Attack_006 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("骰子數量1"), MinValue(1)] private int _dice_1 = 1;
        [SerializeField, Label("毒素累積")] private int _poison = 0;
        [SerializeField, Label("麻痺累積")] private int _paralyzed = 0;
        [SerializeField, Label("回合週期")] private int _rounds = 1;
        [SerializeField, Label("攻擊特效1")] private CombatVFXItem _vfxItem;

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            var target = param.Target;
            if (target.Stat.IsMinHealth())
            {
                yield break;
            }
            var round = param.CombatManager.CurrentRounds;
            // Round 0 never fires. With _rounds 3, the effect fires on rounds 3, 6, 9 and so on.
            if (round > 0 && round % _rounds == 0)
            {
                yield return param.UI.Cast();
                // The dice are rolled even when _paralyzed is 0, in which case the result goes
                // unused.
                var dice = DiceUtils.GetDiceResult(_dice_1, 6);
                if (_vfxItem.Prefab)
                {
                    var position = param.Source.Character.GetVFXPosition(_vfxItem.Position);
                    // The VFX is flipped only when it is relative and the source stands on the
                    // left. A source on the right uses EnemyPrefab instead.
                    var flip = _vfxItem.Relative && !param.Source.Character.RightPosition;
                    var prefab = param.Source.Character.RightPosition ? _vfxItem.EnemyPrefab : _vfxItem.Prefab;
                    param.CombatManager.CreateVFX(prefab, position, flip);
                    SoundManager.Instance.PlaySound(_vfxItem.Sound.Key);
                    // Waits the VFX duration so that the shake and the buildups follow the effect
                    // rather than overlapping it.
                    yield return new WaitForSeconds(_vfxItem.Duration);
                }
                yield return target.Shake(0.2f);
                if (_poison != 0)
                {
                    yield return target.ModifyPoisonValue(_poison);
                }
                if (_paralyzed != 0)
                {
                    // For example, _paralyzed 2 with a dice roll of 4 adds 6 paralysis.
                    var paralyzed = _paralyzed + dice.Result;
                    yield return target.ModifyParalyzedValue(paralyzed);
                }
                yield return param.UI.CastFinish();
            }
        }
    }
}
