/*
 * A fate bonus row for the hero's relationship with one character. It shows that character's icon
 * and localized name, is bounded to 0.._max, and writes the absolute value back on commit.
 */
using OBB.Framework.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    /// <summary>
    /// 主角與角色的關係
    /// </summary>
    public class FateBonusSocial : FateBonusItem
    {
        [SerializeField]
        private RelationshipStat _stat;

        [SerializeField]
        private Image _icon;

        protected override int Min => 0;
        protected override int Max => _max;

        [SerializeField]
        private int _max = 100;

        protected override int CurrentValue => _stat.Value;

        /// <summary>
        /// The icon and name are filled before Init, which captures the stat's current Value as the
        /// baseline. The name key comes from the relationship type's string value.
        /// </summary>
        public void Setup(RelationshipStat stat)
        {
            _stat = stat;
            _icon.sprite = stat.Icon;

            var nameKey = $"Character/{_stat.Type.GetStringValue()}";
            NameText.text = LocalizationManager.Instance.LocaleResolver.GetString(nameKey);

            Init();
        }

        protected override void ApplyValue(int value, int delta)
        {
            // Sets the relationship to the final value and ignores delta.
            _stat.SetValue(value);
        }
    }
}
