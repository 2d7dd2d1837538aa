/*
 * Performs a burst of up to maxCount critical strikes on rounds that are a multiple of _rounds.
 * The burst count is either fixed by _count or taken from the source's attack combo count plus
 * _additionCombo. One dodge roll covers the whole burst. Each iteration separately rolls _rate,
 * and a passing roll plays Cast, rolls damage and accumulates it in totalDamage. Damage, combo
 * gain and state effects are applied once after the loop, and only if the burst hit. CastFinish
 * runs once at the end, even when no iteration passed its roll.
 */
using System.Collections;
using UnityEngine;
using Mortal.Core;
using NaughtyAttributes;

namespace Mortal.Combat
{
    [CreateAssetMenuAttribute(menuName = "Mortal/決鬥/狀態效果/攻擊/基礎爆擊傷害", fileName = "C_Attack_009")]
    public class C_Attack_009 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("發動機率"), MinValue(0), MaxValue(1)] private float _rate = 1f;
        [SerializeField, Label("發動次數"), Min(1)] private int _count = 1;
        [SerializeField, Min(1), Label("回合週期")] private int _rounds = 1;
        [SerializeField, Label("可迴避")] private bool _canDodge = true;
        [SerializeField, Label("傷害")] private DiceStatItem _diceStat;
        [SerializeField, Label("依連擊數發動")] private bool _castByCombo = false;
        [SerializeField, Label("額外次數"), ShowIf(nameof(_castByCombo))] private int _additionCombo = 0;
        [SerializeField, Label("連擊數"), Min(0)] private int _addCombo = 0;
        [SerializeField, Label("敵方惡人加成")] private bool _checkTargetKarma = false;
        [SerializeField, Label("傷害"), ShowIf(nameof(_checkTargetKarma))] private DiceStatItem _karmaDiceStat;
        [SerializeField, Label("狀態效果")] private CombatApplyStateItem[] _stateItem;
        [SerializeField, Label("特效")] private CombatVFXItem _vfxItem;

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            var target = param.Target;
            if (target.Stat.IsMinHealth())
            {
                yield break;
            }
            var source = param.Source;
            var combatManager = param.CombatManager;
            var round = combatManager.CurrentRounds;
            var hit = false;
            // Round 0 never fires. With _rounds 2, the burst fires on rounds 2, 4, 6 and so on.
            if (round > 0 && round % _rounds == 0)
            {
                int addCombo = 0;
                int totalDamage = 0;
                var castCount = 0;
                var count = 0;
                var maxCount = 0;
                if (_castByCombo)
                {
                    // For example, a source with AttackComboCount 3 and _additionCombo 1 gets up
                    // to 4 strikes. A combo count of 0 with no extra gives no strikes, though Cast
                    // and CastFinish bracketing still finishes normally.
                    maxCount = source.Stat.AttackComboCount;
                    maxCount += _additionCombo;
                }
                else
                {
                    maxCount = _count;

                }
                var rate = target.GetBaseDodgeRate();
                // One roll decides the whole burst. _canDodge false overrides it so every strike
                // lands.
                hit = Random.value <= rate;
                if (!_canDodge)
                {
                    hit = true;
                }
                while (count < maxCount)
                {
                    // Iterations whose roll fails still advance count, so maxCount bounds the
                    // attempts rather than the successes.
                    if (!target.IsDead && Random.value <= _rate)
                    {
                        yield return param.UI.Cast();
                        castCount++;
                        var diceResult = DiceUtils.GetDiceResult(_diceStat.Dice, _diceStat.Sides);
                        // For example, Base 2 plus a roll of 10 adds -12 per successful strike, so
                        // two successes total -24 before any karma bonus.
                        var damage = (_diceStat.Base + diceResult.Result) * -1;
                        totalDamage += damage;
                        // When enabled, a target whose Karma is below 40 takes a second, separate
                        // roll from _karmaDiceStat each strike.
                        if (_checkTargetKarma && target.Stat.Data.Karma < 40)
                        {
                            var karma_result = DiceUtils.GetDiceResult(_karmaDiceStat.Dice, _karmaDiceStat.Sides);
                            var karma_damage = (_karmaDiceStat.Base + karma_result.Result) * -1;
                            totalDamage += karma_damage;
                        }
                        if (hit)
                        {
                            yield return HandleVfxItem(source, _vfxItem, param);
                            yield return target.Shake(0.1f);
                        }
                        else
                        {
                            // On a dodge, the VFX and dodge animation play once, and only if the
                            // first iteration passed its roll.
                            if (count == 0)
                            {
                                yield return HandleVfxItem(source, _vfxItem, param);
                                yield return target.Character.Dodge();
                            }
                        }
                        if (_addCombo > 0)
                        {
                            addCombo += _addCombo;
                        }
                    }
                    count++;
                }
                if (hit)
                {
                    // Damage is applied only while the accumulated total is negative, so a burst
                    // with no successful strikes changes no health.
                    if (totalDamage < 0)
                    {
                        yield return combatManager.DisplayHealth(totalDamage, target);
                        yield return target.ModifyHealth(totalDamage);
                        combatManager.AddGameLog($"{target.CharacterName}血量{totalDamage}");
                    }
                    // The combo gain accumulates per successful strike and goes to the source, and
                    // only on a hit.
                    if (addCombo > 0)
                    {
                        source.Stat.AttackComboCount += addCombo;
                        yield return source.UpdateAttackCombo();
                    }
                    if (castCount > 0)
                    {
                        foreach (var item in _stateItem)
                        {
                            var controller = GetController(item.CastType, param);
                            // Effects already on the chosen controller are skipped without a roll,
                            // which keeps the burst from re-adding them.
                            if (!controller.ExistEffect(item.Effect.Key) && Random.value <= item.CastRate)
                            {
                                yield return controller.AddStateEffect(item.Effect.Key);
                            }
                        }
                    }
                }

                yield return param.UI.CastFinish();
            }
        }
    }
}
