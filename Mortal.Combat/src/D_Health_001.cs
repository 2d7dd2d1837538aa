/*
 * Before each action, takes a share of the chosen side's current health, shows it as poison and
 * applies it as damage.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(
    menuName = "Mortal/決鬥/狀態效果/數值/持續傷害與停止/比例血量傷害",
    fileName = "D_Health_Pct_X")]
    public class D_Health_001 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("降低體力比例"), MinValue(0), MaxValue(1)]
        private float _rate;
        [SerializeField, Label("對象")]
        private CombatCharacterType _type = CombatCharacterType.我方;

        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            CombatActionController controller = GetController(_type, param);
            CombatManager manager = param.CombatManager;
            // The share is taken from current health, not maximum health, so each tick shrinks as
            // health falls: 90 health at a rate of 0.1 costs 9.
            int reduce = Mathf.RoundToInt(controller.Stat.CurrentHealth * _rate) * -1;
            // Using the value itself as the minimum only caps it at -1, so a tick always costs at
            // least one point; 3 health at 0.1 rounds to 0 and becomes -1.
            reduce = Mathf.Clamp(reduce, reduce, -1);
            manager.DisplayPoison(reduce, controller);
            yield return controller.ModifyHealth(reduce);
        }
    }   
}
