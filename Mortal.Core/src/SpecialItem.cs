/*
 * Defines a valuable item type with no extra fields, only its type and localization keys.
 */
using UnityEngine;

namespace Mortal.Core
{
    /// <summary>
    /// 貴重品
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/道具/貴重品", fileName = "Special")]
    public class SpecialItem : ItemData, IMiscItem,IGameStat
    {
        public override GameItemType ItemType => GameItemType.貴重品;

        public override string GetTitleKey()
        {
            // Keys are "Special/Title/", "Special/Name/" or "Special/Desc/" followed by the Id.
            return "Special/Title/" + Id;
        }

        public override string GetNameKey()
        {
            return "Special/Name/" + Id;
        }

        public override string GetDescKey()
        {
            return "Special/Desc/" + Id;
        }
    }
}
