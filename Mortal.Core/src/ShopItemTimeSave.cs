/*
 * Serializable name and trigger flag, kept in ShopSave's Times list.
 */
using System;

namespace Mortal.Core
{
    [Serializable]
    public class ShopItemTimeSave
    {
        public string Name;
        public bool IsTrigger;
    }
}
