/*
 * Base class for inventory items, holding the Id, icon, base cost and held count that the item
 * collections and ItemDatabase read and change. Subclasses supply the item type and the
 * localization keys.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

namespace Mortal.Core
{
    public abstract class ItemData : ScriptableObject,IGameItem
    {
        [SerializeField]
        [LabelAttribute("開發備註")]
        private string _devNote = "";

        [SerializeField]
        [LabelAttribute("編號")]
        private string _id = "";

        [SerializeField]
        [ShowAssetPreview(64, 64)]
        [LabelAttribute("圖示")]
        private Sprite _image;

        [SerializeField]
        [LabelAttribute("預設價格")]
        private int _cost;

        [SerializeField]
        [LabelAttribute("持有數量")]
        private int _currentCount;

        [SerializeField]
        [LabelAttribute("設定任務狀態")]
        private PlayerMissionStat[] _applyMissionStat;

        public abstract GameItemType ItemType { get; }

        public abstract string GetTitleKey();
        public abstract string GetNameKey();
        public abstract string GetDescKey();

        public string Id => _id;

        public Sprite Image => _image;

        public int Cost => _cost;

        public int CurrentCount => _currentCount;

        public PlayerMissionStat[] ApplyMissionStat => _applyMissionStat;

        /// <summary>
        /// Virtual so subclasses can clear extra state; Book also clears its training.
        /// </summary>
        public virtual void Reset()
        {
            _currentCount = 0;
        }

        public void SetCount(int count)
        {
            // Unlike AddCount, this does not floor the value at 0.
            _currentCount = count;
        }

        public void AddCount(int count)
        {
            _currentCount += count;
            // Keeps the count from going negative, e.g. 1 plus -3 gives 0.
            _currentCount = Mathf.Max(0, _currentCount);
        }

        public int GetSellPrice()
        {
            // 40% of cost, rounded, e.g. cost 25 gives 10.
            return Mathf.RoundToInt(_cost * 0.4f);
        }

        public int GetBuyPrice(float discount)
        {
            // Discount is a fraction, e.g. cost 100 with discount 0.2 gives 80.
            return Mathf.RoundToInt(_cost * (1- discount));
        }
    }
}
