/*
 * Before each action, adds poison build-up to the source itself and restores its stamina. The
 * stamina is multiplied by a bonus when Internal is 60 or more. InitCheck uses the same 60
 * threshold, so an effect that passed it normally takes the bonus path.
 */
using NaughtyAttributes;
using System.Collections;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/氣力系/焚火心印", fileName = "S_021")]
    public class S_021 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("毒累積值"), MinValue(0)]
        private int _poisonValue = 1;

        [SerializeField, Label("恢復氣力"), MinValue(0)]
        private int _restoreStamina = 1;

        [SerializeField, Label("老陽加成")]
        private float _addRate = 1;

        public override bool InitCheck(CombatStateEffectParameter param)
        {
            return param.Source.Stat.Data.Internal >= 60;
        }

        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            CombatActionController source = param.Source;
            int internalValue = source.Stat.Data.Internal;

            int poisonValue = _poisonValue;
            int restoreStamina = _restoreStamina;

            if (internalValue >= 60)
            {
                // Example: 2 stamina at a rate of 1.5 gives 3. RoundToInt sends halves to the even
                // integer, so 1 at a rate of 2.5 gives 2.
                restoreStamina = Mathf.RoundToInt(restoreStamina * _addRate);
            }

            yield return param.UI.Cast();

            // The poison goes on the source, not the target.
            yield return source.ModifyPoisonValue(poisonValue);
            yield return param.CombatManager.DisplayStamina(restoreStamina, source);
            yield return source.ModifyStamina(restoreStamina);

            yield return param.UI.CastFinish();
        }

    }
}
