/*
 * Works across three hooks through the shared source.Stat.BlockHelp flag. ApplyAfterAction decides
 * the flag and, on success, resets the target's damage result. TriggerDuringAttack shows a
 * localised message while the flag is set, and ApplyBeforeResult gives the target the configured
 * effect. Every run of ApplyAfterAction sets or clears the flag, so the other two hooks act on its
 * latest decision.
 */
using System.Collections;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(
  menuName = "Mortal/決鬥/狀態效果/特殊/防禦反制/折花手",
  fileName = "S_008")]
    public class S_008 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("發動機率")]
        private float _rate;
        [SerializeField, Label("賦予對方狀態")]
        private CombatStateEffectScriptable _effect;



        public override IEnumerator ApplyAfterAction(CombatStateEffectParameter param)
        {
            CombatActionController source = param.Source;
            CombatActionController target = param.Target;
            // Only a 備揍 action by the source against a 暗器 action by the target can trigger this;
            // every other pairing clears the flag.
            if (source.CurrentActionResult.Action == CombatActionType.備揍 &&
                target.CurrentActionResult.Action == CombatActionType.暗器)
            {
                // A rate of 1 or more always succeeds, and 0.3 passes on roughly three rolls in
                // ten.
                if (Random.value <= _rate)
                {
                    source.Stat.BlockHelp = true;
                    // Both parts of the target's pending damage result are replaced: the stat item
                    // with a zero-valued one and the dice with a fresh DiceResult.
                    target.CurrentDamageResult.Item = new CombatStatItem(0);
                    target.CurrentDamageResult.Dice = new DiceResult();
                }
                else
                {
                    source.Stat.BlockHelp = false;
                }
            }
            else
            {
                source.Stat.BlockHelp = false;
            }


            yield return null;
        }

        public override IEnumerator TriggerDuringAttack(CombatStateEffectParameter param)
        {
            CombatActionController source = param.Source;
            LocalizationManager localizationMgr = LocalizationManager.Instance;
            CombatStateEffectUI ui = param.Effect.UI;
            if (source.Stat.BlockHelp)
            {
                yield return ui.Cast();
                string text = localizationMgr.LocaleResolver.GetString("CombatInfo/catchWeapon");
                param.CombatManager.DisplayMessage(text, source);
                yield return ui.CastFinish();
            }
        }

        public override IEnumerator ApplyBeforeResult(CombatStateEffectParameter param)
        {
            CombatActionController source = param.Source;
            CombatActionController target = param.Target;
            if (source.Stat.BlockHelp)
            {
                yield return target.AddStateEffect(_effect.Key);
            }
        }
    }
}
