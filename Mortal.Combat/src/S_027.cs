/*
 * Before each action, stacks a configured state effect on the source, up to three copies. Once
 * three are present, the next trigger calls the removal three times. If the target is alive, it
 * also deals six-sided dice damage with no dodge check. With nothing else changing the count, a
 * fresh source strikes on every fourth trigger.
 */
using Mortal.Core;
using NaughtyAttributes;
using System.Collections;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/支援/無定飛梭", fileName = "S_027")]
    public class S_027 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("傷害骰子")]
        private int _dice = 1;

        [SerializeField]
        private CombatApplyStateItem _applyEffect;

        [SerializeField, Label("特效")]
        private CombatVFXItem _vfxItem;

        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            CombatActionController source = param.Source;
            CombatActionController target = param.Target;

            yield return param.UI.Cast();
            string effectKey = _applyEffect.Effect.Key;

            // A count below 3 adds one copy, and a count of 3 or more spends the stack.
            if (source.CountEffect(effectKey) < 3)
            {
                yield return source.AddStateEffect(effectKey, 0);
            }
            else
            {
                yield return source.InstantlyRemoveEffectByKey(effectKey, true);
                yield return source.InstantlyRemoveEffectByKey(effectKey, true);
                yield return source.InstantlyRemoveEffectByKey(effectKey, true);

                if (!target.IsDead)
                {
                    CombatManager manager = param.CombatManager;

                    // 傷害計算
                    DiceResult diceRandom = DiceUtils.GetDiceResult(_dice, 6);
                    // No base is added, so two dice rolling 3 and 5 give -8.
                    int damage = diceRandom.Result * -1;

                    yield return HandleVfxItem(source, _vfxItem, param);
                    // A shake takes the place of the dodge animation because this strike has no
                    // hit roll.
                    yield return target.Shake(0.2f);

                    yield return manager.DisplayHealth(damage, target);
                    yield return target.ModifyHealth(damage);
                    manager.AddGameLog(string.Format("{0}血量{1}", target.CharacterName, damage));
                }
            }

            yield return param.UI.CastFinish();
        }
    }
}
