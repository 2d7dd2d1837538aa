/*
 * Holds a combat action's name, cost and all-stamina flag, each changed only through its own
 * setter, with the name restorable to its constructed value.
 */
namespace Mortal.Combat
{
    /// <summary>
    /// 招式，有名稱費用
    /// </summary>
    public class CombatActionItem
    {
        /// <summary>
        /// Cost stays 0 until SetCost is called, and any int, including a negative one, is
        /// accepted.
        /// </summary>
        public int Cost { get; private set; }
        public string Name { get; private set; }
        public bool ConsumeAllStamina { get; private set; }

        /// <summary>
        /// Kept so ResetName can restore the name given at construction after SetName.
        /// </summary>
        private string _defaultName = "";

        public CombatActionItem(string name)
        {
            _defaultName = name;
            Name = name;
        }
        public void SetName(string name)
        {
            Name = name;
        }
        public void SetCost(int cost)
        {
            Cost = cost;
        }
        public void SetConsumeAllStamina(bool value)
        {
            ConsumeAllStamina = value;
        }
        /// <summary>
        /// Undoes every earlier SetName, and leaves Name unchanged if SetName was never called.
        /// </summary>
        public void ResetName()
        {
            Name = _defaultName;
        }
    }
}
