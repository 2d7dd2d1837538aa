/*
 * Defines a misc item type with no extra fields, only its type and localization keys built from
 * the Id.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    /// <summary>
    /// 雜物
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/道具/雜物", fileName = "New Misc")]
    public class Misc : ItemData, IMiscItem,IGameStat
    {
        public override GameItemType ItemType => GameItemType.雜物;

        public override string GetTitleKey()
        {
            // Keys are "Misc/Title/", "Misc/Name/" or "Misc/Desc/" followed by the Id.
            return "Misc/Title/" + Id;
        }

        public override string GetNameKey()
        {
            return "Misc/Name/" + Id;
        }

        public override string GetDescKey()
        {
            return "Misc/Desc/" + Id;
        }
    }
}
