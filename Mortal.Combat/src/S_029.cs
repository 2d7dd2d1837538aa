/*
 * On rounds that fall on the configured cycle, strikes the target for six-sided dice damage scaled
 * by the source's attack combo count. This requires the source's stamina level to meet the
 * required tier and at least one combo. On a hit, the damage is logged and each configured state
 * item may apply to the source or the target by its cast type. Rounds off the cycle, a low stamina
 * level or zero combos skip everything, including the UI cast.
 */
using Mortal.Core;
using NaughtyAttributes;
using System.Collections;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/連擊系/發動連擊數傷害", fileName = "S_029")]
    public class S_029 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("基礎攻擊")]
        private int _dice = 1;

        [SerializeField, Label("連擊傷害加成")]
        private float _rate = 0.1f;

        [SerializeField, Label("境界"), Min(0), MaxValue(3)]
        private int _staminaLevel;

        [SerializeField, Label("狀態效果")]
        private CombatApplyStateItem[] _stateItem;

        [SerializeField, Label("回合週期")]
        private int _rounds = 1;

        [SerializeField, Label("特效")]
        private CombatVFXItem _vfxItem;

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            CombatActionController source = param.Source;
            CombatActionController target = param.Target;
            CombatManager manager = param.CombatManager;
            // Round 0 never triggers. With a cycle of 3, the strike runs on rounds 3, 6, 9 and so
            // on.
            int currentRound = manager.CurrentRounds;
            bool hit = false;

            // 符合週期才發動
            if (currentRound > 0 && currentRound % _rounds == 0)
            {
                // 閃避判定
                float rate = target.GetBaseDodgeRate();
                hit = Random.value <= rate;

                int stamina = source.GetStaminaLevel();
                int comboCount = source.Stat.AttackComboCount;
                // Both conditions must hold. _staminaLevel is limited to 0 through 3 in the
                // inspector and compared against GetStaminaLevel.
                if (stamina >= _staminaLevel && comboCount > 0)
                {
                    int diceResult = DiceUtils.GetDiceResult(_dice, 6).Result;
                    float incraceRate = comboCount * _rate;
                    // Example: two dice totalling 7 with 3 combos at 0.1 give 7 * 1.3 = 9.1, which
                    // rounds to 9 and becomes -9.
                    int totalDamageFloat = Mathf.RoundToInt(diceResult * (1 + incraceRate));
                    int totalDamage = totalDamageFloat * -1;

                    yield return param.UI.Cast();

                    yield return HandleVfxItem(source, _vfxItem, param);

                    yield return target.HandleDodgeAction(hit, 0.2f);

                    if (hit)
                    {
                        yield return manager.DisplayHealth(totalDamage, target);
                        yield return target.ModifyHealth(totalDamage);

                        manager.AddGameLog(string.Format("{0}血量{1}", target.CharacterName, totalDamage));

                        if (_stateItem != null)
                        {
                            foreach (CombatApplyStateItem item in _stateItem)
                            {
                                CombatActionController stateTarget = GetController(item.CastType, param);

                                // An item is skipped if the chosen controller already has its
                                // effect, so repeated hits do not stack it. Otherwise CastRate is
                                // the chance.
                                if (!stateTarget.ExistEffect(item.Effect.Key) && Random.value <= item.CastRate)
                                {
                                    yield return stateTarget.AddStateEffect(item.Effect.Key, 0);
                                }
                            }
                        }
                    }

                    // This sits inside the stamina and combo branch so that it pairs with the Cast
                    // above.
                    yield return param.UI.CastFinish();
                }
            }
        }
    }
}
