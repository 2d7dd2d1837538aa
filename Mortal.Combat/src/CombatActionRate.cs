/*
 * Pairs a combat action type with a rate. ActionType and Rate are fixed at construction, while Min
 * and Max stay settable afterwards.
 */
namespace Mortal.Combat
{
    /// <summary>
    /// 戰鬥行動概率
    /// </summary>
    public class CombatActionRate
    {
        public CombatActionType ActionType { get; private set; }
        public float Rate { get; private set; }
        public float Min { get; set; }
        public float Max { get; set; }
        public CombatActionRate(CombatActionType action, float rate)
        {
            ActionType = action;
            Rate = rate;
        }
    }
}
