/*
 * Serializable shop state split into a timing list and four item lists for books, miscs, specials
 * and consumables. The constructor creates all five lists empty, so a newly constructed shop can
 * be filled without null checks.
 */
using System;
using System.Collections.Generic;

namespace Mortal.Core
{
    [Serializable]
    public class ShopSave
    {
        public List<ShopItemTimeSave> Times;
        public List<ShopItemSave> Books;
        public List<ShopItemSave> Miscs;
        public List<ShopItemSave> Specials;
        public List<ShopItemSave> Consumables;

        public ShopSave()
        {
            Times = new List<ShopItemTimeSave>();
            Books = new List<ShopItemSave>();
            Miscs = new List<ShopItemSave>();
            Specials = new List<ShopItemSave>();
            Consumables = new List<ShopItemSave>();
        }
    }
}
