/*
 * Gathers the four item collections, finds its own asset through a static Instance, and looks up
 * items by type and Id. Save writes every item with a positive count into a GameSave, and books
 * also carry their training level and points. Load first resets all collections, then restores
 * counts and training from the save.
 */
using NaughtyAttributes;
using OBB.Framework.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mortal.Core
{
    /// <summary>
    /// 道具資料庫
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/系統/道具資料庫", order = 1)]
    public class ItemDatabase : ScriptableObject
    {
        [SerializeField]
        [LabelAttribute("書籍")]
        private ItemDataCollection _books;
        [SerializeField]
        [LabelAttribute("雜項")]
        private ItemDataCollection _miscs;
        [SerializeField]
        [LabelAttribute("貴重品")]
        private ItemDataCollection _special;
        [SerializeField]
        [LabelAttribute("消耗品")]
        private ItemDataCollection _consumables;

        [NonSerialized]
        private static ItemDatabase _instance;

        public ItemDataCollection Books => _books;
        public ItemDataCollection Miscs => _miscs;
        public ItemDataCollection Special => _special;
        public ItemDataCollection Consumables => _consumables;

        public static ItemDatabase Instance
        {
            get
            {
                // Searched only while the cached reference is missing or destroyed, and the first
                // loaded ItemDatabase found is kept.
                if (!_instance) _instance = Resources.FindObjectsOfTypeAll<ItemDatabase>().FirstOrDefault();
                if (!_instance)
                {
                    Debug.LogError("ItemDatabase instance not exist.");
                }
                return _instance;
            }
        }

        /// <summary>
        /// 重置資料
        /// </summary>
        public void Reset()
        {
            _books.Reset();
            _miscs.Reset();
            _special.Reset();
            _consumables.Reset();
        }

        public IGameItem GetItem(GameItemType type, string id)
        {
            IGameItem target = null;
            // A type not listed here leaves target null.
            switch (type)
            {
                case GameItemType.書籍:
                    target = _books.Get(id);
                    break;
                case GameItemType.貴重品:
                    target = _special.Get(id);
                    break;
                case GameItemType.雜物:
                    target = _miscs.Get(id);
                    break;
                case GameItemType.消耗品:
                    target = _consumables.Get(id);
                    break;
            }

            if (target == null)
            {
                Debug.LogError(type.ToString() + " " + id + " 未定義");
            }
            return target;
        }

        public void SetItem(GameItemType type, string id, int count)
        {
            // GetItem returns null for an unknown type or Id, so these mutators require an
            // existing item.
            GetItem(type, id).SetCount(count);
            Debug.Log(type.ToString() + " " + id + " 移除 1");
        }

        public void AddItem(GameItemType type, string id, int count)
        {
            GetItem(type, id).AddCount(count);
            Debug.Log($"{type.ToString()} {id} 數量調整 {count}");
        }

        public void RemoveItem(GameItemType type, string id)
        {
            // Lowers the count by one through AddCount, so it never goes below 0.
            GetItem(type, id).AddCount(-1);
            Debug.Log(type.ToString() + " " + id + " 移除 1");
        }

        public bool HasItem(GameItemType type, string id)
        {
            var target = GetItem(type, id).CurrentCount;
            return target > 0;
        }

        /// <summary>
        /// 儲存
        /// </summary>
        /// <param name="gameSave"></param>
        public void Save(GameSave gameSave)
        {
            // The explicit Book loop variable casts each entry, so every entry in _books must be a
            // Book.
            foreach (Book item in _books.List)
            {
                // Items with a count of 0 are left out of the save.
                if (item.CurrentCount > 0)
                {
                    gameSave.Books.Add(new BookSave()
                    {
                        Id = item.Id,
                        Count = item.CurrentCount,
                        MartialLevel = item.CurrentMartialLevel,
                        CurrentLevelPoints = item.CurrentLevelPoints
                    });
                }
            }

            foreach (var item in _miscs.List)
            {
                if (item.CurrentCount > 0)
                {
                    gameSave.Miscs.Add(new MiscSave()
                    {
                        Id = item.Id,
                        Count = item.CurrentCount
                    });
                }
            }

            foreach (var item in _special.List)
            {
                if (item.CurrentCount > 0)
                {
                    gameSave.SpecialItems.Add(new SpecialItemSave()
                    {
                        Id = item.Id,
                        Count = item.CurrentCount
                    });
                }
            }

            foreach (var item in _consumables.List)
            {
                if (item.CurrentCount > 0)
                {
                    // Consumables are stored as MiscSave records too, since they need only Id and
                    // count.
                    gameSave.Consumables.Add(new MiscSave()
                    {
                        Id = item.Id,
                        Count = item.CurrentCount
                    });
                }
            }
        }

        /// <summary>
        /// 讀取
        /// </summary>
        /// <param name="gameSave"></param>
        public void Load(GameSave gameSave)
        {
            // Resetting first means items missing from the save end with a count of 0 and books
            // end at training level 0.
            Reset();

            foreach (var item in gameSave.Books)
            {
                var target = _books.Get(item.Id) as Book;
                // Ids not found in a collection are skipped.
                if (target)
                {
                    target.SetCount(item.Count);
                    target.SetMartial(item.MartialLevel, item.CurrentLevelPoints);
                }
            }

            foreach (var item in gameSave.Miscs)
            {
                var target = _miscs.Get(item.Id);
                if (target)
                {
                    target.SetCount(item.Count);
                }
            }

            foreach (var item in gameSave.SpecialItems)
            {
                var target = _special.Get(item.Id);
                if (target)
                {
                    target.SetCount(item.Count);
                }
            }

            // When the save has no consumable list, all consumables stay at 0 after the reset.
            if (gameSave.Consumables != null)
            {
                foreach (var item in gameSave.Consumables)
                {
                    var target = _consumables.Get(item.Id);
                    if (target)
                    {
                        target.SetCount(item.Count);
                    }
                }
            }
        }
    }
}
