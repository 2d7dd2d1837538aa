/*
 * A fate bonus entry for one flag. Its value is the flag's State, clamped to 0.._max, and
 * confirming a change writes the new absolute value back to State.
 */
using OBB.Framework;
using UnityEngine;

namespace Mortal.Core
{
    /// <summary>
    /// 主角通關習慣
    /// </summary>
    public class FateBonusFlag : FateBonusItem
    {
        [SerializeField]
        private FlagData _stat;
        protected override int Min => 0;
        protected override int Max => _max;

        [SerializeField]
        private int _max = 10;
        protected override int CurrentValue => _stat.State;

        /// <summary>
        /// _stat must be assigned before Init, because Init captures CurrentValue from it as the
        /// baseline. The name key is built from the flag asset's name.
        /// </summary>
        public void Setup(FlagData stat)
        {
            _stat = stat;

            var nameKey = $"Flag/Name/{_stat.name}";
            NameText.text = LocalizationManager.Instance.LocaleResolver.GetString(nameKey);

            Init();
        }

        protected override void ApplyValue(int value, int delta)
        {
            // Stores the absolute value. The delta argument is not used here.
            _stat.State = value;
        }
    }
}
