/*
 * A fate bonus row for one character stat, bounded by the stat's own Min and Max. Committing adds
 * the delta to the stat. Good/evil and yin/yang stats display a localized level label instead of
 * the number.
 */
using UnityEngine;

namespace Mortal.Core
{
    /// <summary>
    /// 各項人格數值
    /// </summary>
    public class FateBonusProperty : FateBonusItem
    {
        [SerializeField]
        private GameStat _stat;

        protected override int Min => _stat.Min;
        protected override int Max => _stat.Max;
        protected override int CurrentValue => _stat.FinalValue;

        public void Setup(GameStat stat)
        {
            _stat = stat;
            NameText.text = LocalizationManager.Instance.LocaleResolver.GetString(_stat.GetLocaleKey());

            Init();
        }

        protected override void ApplyValue(int value, int delta)
        {
            // Applies the change as a delta, unlike the flag and social rows, which set an
            // absolute value.
            _stat.AddValue(delta, true);
        }

        protected override string GetValueText(int value)
        {
            var level = _stat.PropertyType;
            if (level == GameStatPropertyType.善惡 || level == GameStatPropertyType.陰陽)
            {
                // GameStatUtils.GetGameStatLevel maps the value, using the stat's Max and
                // LevelLength, to an index into LevelText. The label at that index is localized
                // under StatLevel/.
                int index = GameStatUtils.GetGameStatLevel(value, _stat.Max, _stat.LevelLength);
                string key = _stat.LevelText[index];
                
                return LocalizationManager.Instance.LocaleResolver.GetString("StatLevel/" + key);
            }
            
            return value.ToString();
        }
    }
}
