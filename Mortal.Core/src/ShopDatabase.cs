/*
 * Builds and persists the shop's stock in four runtime lists: books, miscellaneous items,
 * consumables and specials. NewShop clears the lists and time triggers, resets the default item
 * set and adds it, then adds any time-limited sets that GetTimeItems releases for the current game
 * year and month. Save writes the triggered time entries by asset name, plus each stocked item's
 * id and count; Load resets and rebuilds the lists by looking those ids up in ItemDatabase. The
 * lists stay null until ResetItems runs, so Reset, NewShop or Load must come before Save or any
 * access.
 */
using NaughtyAttributes;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/系統/商店資料庫", fileName = "ShopDatabase")]
    public class ShopDatabase : ScriptableObject
    {
        [SerializeField]
        [Label("預設商品")]
        ShopItemsData _defaultItems;

        [SerializeField]
        [Label("特定時間商品"), ReorderableList]
        ShopItemTimeData[] _timeItems;

        static ShopDatabase _instance;

        public List<ShopItem> Books { get; private set; }
        public List<ShopItem> Miscs { get; private set; }
        public List<ShopItem> Consumables { get; private set; }
        public List<ShopItem> Specials { get; private set; }

        [Button("重新排序")]
        private void Reorder()
        {
            // Sorting by asset name only changes the inspector order; Load matches time entries by
            // name, not by position.
            _timeItems = _timeItems.OrderBy(x => x.name).ToArray();
        }

        [Button("重置商店")]
        private void ResetShop()
        {
            NewShop();
        }
        public ShopItemsData DefaultItems => _defaultItems;

        public static ShopDatabase Instance
        {
            get
            {

                // The first loaded ShopDatabase asset is found and cached; if none is loaded, an
                // error is logged and null is returned.
                if (!_instance)
                {
                    _instance = Resources.FindObjectsOfTypeAll<ShopDatabase>().FirstOrDefault();
                }
                if (!_instance)
                {
                    Debug.LogError("ShopDatabase instance not exist.");
                }
                return _instance;
            }
        }


        public void ResetItems()
        {
            Books = new List<ShopItem>();
            Miscs = new List<ShopItem>();
            Consumables = new List<ShopItem>();
            Specials = new List<ShopItem>();
        }

        public void Reset()
        {
            ResetItems();

            foreach (var item in _timeItems)
            {
                // The trigger flags live on the ShopItemTimeData assets, so clearing them here
                // makes every time-limited set eligible again.
                item.SetTrigger(false);
            }
        }

        /// <summary>
        /// 新遊戲
        /// </summary>
        public void NewShop()
        {
            Reset();

            _defaultItems.Reset();
            AddShopItem(_defaultItems);
            UpdateItemFromMission();
        }

        public void UpdateItemFromMission()
        {
            // Reads the global player game time, so the player data must already hold the current
            // year and month.
            var time = PlayerStatManagerData.Instance.GameTime;
            var list = GetTimeItems(time.Year, time.Month);
            foreach (var item in list)
            {
                AddShopItem(item);
            }
        }

        public List<ShopItemsData> GetTimeItems(int year, int month)
        {
            var itemList = new List<ShopItemsData>();
            foreach (var item in _timeItems)
            {
                // With mission checking on, every listed mission must be at its required key.
                // Three checks with two matching give triggerCount 2 of 3, and the entry is
                // skipped; an empty list passes because 0 equals 0.
                if (!item.IsTrigger && item.CheckMissionStat)
                {                    
                    int len = item.MissionStat.Length;
                    int triggerCount = 0;
                    
                    foreach (var check in item.MissionStat)
                    {
                        if (check.Mission.CurrentKey == check.Key)
                            triggerCount++;
                    }

                    if (triggerCount != len)
                        continue;
                }

                // The date must match exactly, so a set for year 1, month 4 is released only while
                // the game time is in that month. Once added, it is flagged and is not returned
                // again until Reset.
                if (!item.IsTrigger && item.Year == year && item.Month == month)
                {
                    itemList.Add(item.ItemData);
                    item.SetTrigger(true);
                }
            }

            return itemList;
        }

        void AddShopItem(ShopItemsData itemData)
        {
            var itemDatabase = ItemDatabase.Instance;
            var books = itemData.Books;

            for (int i = 0; i < books.Length; i++)
            {
                var item = books[i];

                // A book is skipped if it is already stocked or if the player's item has a nonzero
                // CurrentCount. Precondition: every book id exists in ItemDatabase.Books, because
                // the lookup result is used without a null check.
                if (!Books.Exists(x => x.Id == item.Id))
                {
                    var playerItem = GetPlayerItem(item.Id, itemDatabase.Books.List);
                    if (playerItem.CurrentCount == 0)
                        Books.Add(new ShopItem(item.Data, item.DefaultCount));
                }

            }

            // Misc and consumable entries are always appended, with no duplicate or ownership
            // check, so a set added twice stocks them twice.
            foreach (var item in itemData.Miscs)
            {
                Miscs.Add(new ShopItem(item.Data, item.DefaultCount));
            }

            foreach (var item in itemData.Consumables)
            {
                Consumables.Add(new ShopItem(item.Data, item.DefaultCount));
            }

            foreach (var item in itemData.Specials)
            {
                // Specials follow the same ownership rule as books, but without the duplicate
                // check.
                var playerItem = GetPlayerItem(item.Id, itemDatabase.Special.List);
                if (playerItem.CurrentCount == 0)
                    Specials.Add(new ShopItem(item.Data, item.DefaultCount));
            }
        }

        void AddBook(string id, int count)
        {
            // Ids not found in ItemDatabase return null and are skipped, so a saved entry whose
            // item no longer exists is dropped on load.
            var item = GetPlayerItem(id, ItemDatabase.Instance.Books.List);

            if (item != null)
                Books.Add(new ShopItem(item, count));
        }

        void AddMisc(string id, int count)
        {
            var item = GetPlayerItem(id, ItemDatabase.Instance.Miscs.List);
            if (item != null)
                Miscs.Add(new ShopItem(item, count));
        }

        void AddConsumables(string id, int count)
        {
            var item = GetPlayerItem(id, ItemDatabase.Instance.Consumables.List);
            if (item != null)
                Consumables.Add(new ShopItem(item, count));
        }

        void AddSpecial(string id, int count)
        {
            var item = GetPlayerItem(id, ItemDatabase.Instance.Special.List);
            if (item != null)
                Specials.Add(new ShopItem(item, count));
        }

        private ItemData GetPlayerItem(string id, List<ItemData> list)
        {
            var item = list.FirstOrDefault(x => x.Id == id);
            return item;
        }

        public void Save(GameSave gameSave)
        {
            foreach (var time in _timeItems)
            {
                // Only triggered entries are written; Load starts from Reset, so every entry not
                // listed comes back untriggered.
                if (time.IsTrigger)
                {
                    gameSave.Shop.Times.Add(new ShopItemTimeSave
                    {
                        Name = time.name,
                        IsTrigger = time.IsTrigger
                    });
                }
            }

            foreach (var item in Books)
            {
                gameSave.Shop.Books.Add(new ShopItemSave
                {
                    Id = item.Data.Id,
                    Count = item.Count,
                });
            }

            foreach (var item in Miscs)
            {
                gameSave.Shop.Miscs.Add(new ShopItemSave
                {
                    Id = item.Data.Id,
                    Count = item.Count,
                });
            }

            foreach (var item in Consumables)
            {
                gameSave.Shop.Consumables.Add(new ShopItemSave
                {
                    Id = item.Data.Id,
                    Count = item.Count,
                });
            }

            foreach (var item in Specials)
            {
                gameSave.Shop.Specials.Add(new ShopItemSave
                {
                    Id = item.Data.Id,
                    Count = item.Count,
                });
            }
        }

        public void Load(GameSave gameSave)
        {
            Reset();

            foreach (var time in gameSave.Shop.Times)
            {
                var data = _timeItems.FirstOrDefault(x => x.name == time.Name);
                // Saved names with no matching asset are ignored.
                if (data != null)
                {
                    data.SetTrigger(time.IsTrigger);
                }
            }

            // A category missing from the save leaves that list empty; it does not fall back to
            // the default stock.
            if (gameSave.Shop.Books != null)
            {
                foreach (var item in gameSave.Shop.Books)
                {
                    AddBook(item.Id, item.Count);
                }
            }

            if (gameSave.Shop.Miscs != null)
            {
                foreach (var item in gameSave.Shop.Miscs)
                {
                    AddMisc(item.Id, item.Count);
                }
            }

            if (gameSave.Shop.Consumables != null)
            {
                foreach (var item in gameSave.Shop.Consumables)
                {
                    AddConsumables(item.Id, item.Count);
                }
            }

            if (gameSave.Shop.Specials != null)
            {
                foreach (var item in gameSave.Shop.Specials)
                {
                    AddSpecial(item.Id, item.Count);
                }
            }
        }
    }
}
