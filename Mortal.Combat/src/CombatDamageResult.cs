/*
 * Holds one damage roll. InitDamage is computed on each read as the stat item's FinalValue plus
 * the dice result, so FinalValue 12 and a roll of 5 give 17.
 */
using Mortal.Core;

namespace Mortal.Combat
{
    public class CombatDamageResult
    {
        public DiceResult Dice { get; set; }
        public CombatStatItem Item { get; set; }
        public int DamageCount { get; set; }
        public int BaseDamage { get { return Item.FinalValue; } }
        public int InitDamage { get { return BaseDamage + Dice.Result; } }
        public string OverrideAnimation { get; set; }

        /// <summary>
        /// A zero base stat and a fresh dice result let both computed properties be read right
        /// away.
        /// </summary>
        public CombatDamageResult()
        {
            Item = new CombatStatItem(0);
            Dice = new DiceResult();
        }
    }
}
