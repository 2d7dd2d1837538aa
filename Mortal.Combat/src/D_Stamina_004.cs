/*
 * Before each action, removes a fixed amount of stamina from the side picked by _type, showing the
 * change before applying it.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(
     menuName = "Mortal/決鬥/狀態效果/數值/持續傷害與停止/每回合減少氣力",
     fileName = "D_Stamina_004")]
    public class D_Stamina_004 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("對象")]
        private CombatCharacterType _type = CombatCharacterType.我方;
        /// <summary>
        /// The amount is entered as a positive count from 1 to 20 and negated when used, so 3
        /// removes three points every time the hook runs.
        /// </summary>
        [SerializeField, Label("減少氣力"), MinValue(1), MaxValue(20)]
        private int _value = 1;

        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            int value = _value * -1;
            CombatManager manager = param.CombatManager;
            CombatActionController action = GetController(_type, param);
            yield return manager.DisplayStamina(value, action);
            yield return action.ModifyStamina(value);
        }
    }
}
