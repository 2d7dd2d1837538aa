/*
 * After an action's result, this has a chance to strike the target's stamina with a dice roll and,
 * on a hit, to add or remove state effects on chosen characters. The trigger roll, the dodge roll
 * and each state item's own roll are separate Random.value draws. Cast and CastFinish run only
 * when the trigger roll passes.
 */
using Mortal.Core;
using NaughtyAttributes;
using System.Collections;

using UnityEngine;

namespace Mortal.Combat
{
    //骰子 + 蛐蛐兒氣力
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/攻擊/氣力", fileName = "C_Attack_003")]
    public class C_Attack_003 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("發動機率"), MinValue(0f), MaxValue(1f)]
        private float _rate = 0.5f;
        [SerializeField, Label("傷害")]
        private DiceStatItem _diceStat;

        /// <summary>
        /// Each entry picks a character through CastType and applies only if its own roll is at or
        /// below CastRate.
        /// </summary>
        [SerializeField, Label("狀態效果")]
        private CombatApplyStateItem[] _stateItem;
        [SerializeField, Label("移除狀態效果")]
        private CombatApplyStateItem[] _removeStateItem;
        [SerializeField, Label("特效")]
        private CombatVFXItem _vfxItem;

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            var source = param.Source;
            var target = param.Target;
            var combatManager = param.CombatManager;

            float random = Random.value;

            bool hit = false;

            if (random <= _rate)
            {
                yield return param.UI.Cast();

                var diceResult = DiceUtils.GetDiceResult(_diceStat.Dice, _diceStat.Sides);

                // Base is added before negation. For example, Base 2 with a dice Result of 7 gives
                // -9 to stamina.
                int damage = (_diceStat.Base + diceResult.Result) * -1;

                float dodgeRate = target.GetBaseDodgeRate();
                // A roll at or below GetBaseDodgeRate counts as a hit. The visual effect and the
                // dodge handling run either way, but stamina loss and state changes happen only on
                // a hit.
                hit = Random.value <= dodgeRate;
                yield return HandleVfxItem(source, _vfxItem, param);
                yield return target.HandleDodgeAction(hit, 0.1f);

                if (hit)
                {
                    yield return combatManager.DisplayStamina(damage, target);
                    yield return target.ModifyStamina(damage);
                    combatManager.AddGameLog($"{target.CharacterName}氣力{damage}");

                    //這執行的就是，對其中一種對象，給予狀態效果
                    if (_stateItem != null)
                    {
                        foreach (var item in _stateItem)
                        {
                            var controller = GetController(item.CastType, param);

                            var rate = Random.value;

                            // Entries are rolled independently, so with two entries at CastRate
                            // 0.5, neither, one or both may apply.
                            if (rate > item.CastRate)
                            {
                                continue;
                            }

                            yield return controller.AddStateEffect(item.Effect.Key, 0);
                        }
                    }

                    //這執行的就是，對其中一種對象，移除狀態效果
                    if (_removeStateItem != null)
                    {
                        foreach (var item in _removeStateItem)
                        {
                            var controller = GetController(item.CastType, param);

                            var rate = Random.value;

                            if (rate > item.CastRate)
                            {
                                continue;
                            }

                            // Removals run after all additions, so an entry listed in both arrays
                            // can be added and then removed in the same strike when both rolls
                            // pass.
                            yield return controller.InstantlyRemoveEffectByKey(item.Effect.Key, true);
                        }
                    }
                }
                yield return param.UI.CastFinish();
            }
        }
    }
}
