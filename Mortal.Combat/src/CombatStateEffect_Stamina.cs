/*
 * Four stamina effects, each of which shows a stamina gain and then applies it to the source with
 * ModifyStamina. B_Stamina_001 adds a fixed amount before every action, and B_Stamina_002 adds a
 * fixed amount once when the effect starts. B_Stamina_003 and B_Stamina_004 add an amount before
 * every action, scaled from the source's strategy level or its attack combo count.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenuAttribute(menuName = "Mortal/決鬥/狀態效果/回復/每回合額外氣力", fileName = "B_Stamina_001")]
    public class B_Stamina_001 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("額外氣力"), MinValue(1), MaxValue(100)]
        private int _addStamina = 1;

        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            CombatManager combatManager = param.CombatManager;
            yield return combatManager.DisplayStamina(_addStamina, param.Source);
            yield return param.Source.ModifyStamina(_addStamina);
        }
    }

    [CreateAssetMenuAttribute(menuName = "Mortal/決鬥/狀態效果/回復/初始氣力", fileName = "B_Stamina_002")]
    public class B_Stamina_002 : CombatStateEffectUnitScriptable
    {
        /// <summary>
        /// This is applied once in Init, so unlike B_Stamina_001 it does not repeat each action.
        /// </summary>
        [SerializeField, Label("額外氣力"), MinValue(1), MaxValue(100)]
        private int _initStamina = 1;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            CombatManager combatManager = param.CombatManager;
            yield return combatManager.DisplayStamina(_initStamina, param.Source);
            yield return param.Source.ModifyStamina(_initStamina);
        }
    }


    [CreateAssetMenuAttribute(menuName = "Mortal/決鬥/狀態效果/回復/戰術等級_每回合額外氣力", fileName = "B_Stamina_003")]
    public class B_Stamina_003 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("加成率")]
        private float _rate = 1;

        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            CombatActionController source = param.Source;
            CombatManager combatManager = param.CombatManager;
            int strategyLevel = source.Stat.Data.StrategyLevel;
            // Example: strategy level 4 and _rate 1.5 give 6.
            int addStamina = Mathf.RoundToInt(strategyLevel * _rate);
            yield return combatManager.DisplayStamina(addStamina, source);
            yield return param.Source.ModifyStamina(addStamina);
        }

    }

    [CreateAssetMenuAttribute(menuName = "Mortal/決鬥/狀態效果/回復/連擊數_每回合額外氣力", fileName = "B_Stamina_004")]
    public class B_Stamina_004 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("加成率")]
        private float _rate = 1;

        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            CombatActionController source = param.Source;
            CombatManager combatManager = param.CombatManager;
            int attackComboCount = source.Stat.AttackComboCount;
            // Mathf.RoundToInt rounds halves to even: combo 3 at _rate 0.5 gives 1.5 and adds 2,
            // and combo 5 gives 2.5 and also adds 2. A combo of 0 still shows a gain of 0.
            int addStamina = Mathf.RoundToInt(attackComboCount * _rate);
            yield return combatManager.DisplayStamina(addStamina, source);
            yield return param.Source.ModifyStamina(addStamina);
        }

    }

}
