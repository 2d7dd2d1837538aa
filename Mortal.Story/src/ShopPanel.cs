using Mortal.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Story
{
    /// <summary>
    /// The shop screen. Two toggles switch between the buy list and the sell list, each shown with
    /// its own trade button. The button trades the goods chosen in its list for their total cost in
    /// silver, and the dialog texts tell the result or describe the selected goods.
    /// </summary>
    public class ShopPanel : MonoBehaviour
    {
        [SerializeField] private Toggle _buyToggle;
        [SerializeField] private Toggle _sellToggle;
        [SerializeField] private ShopListPanel _buyList;
        [SerializeField] private ShopListPanel _sellList;
        [SerializeField] private Button _buyButton;
        [SerializeField] private Button _sellButton;
        [SerializeField] private Text _dialogTitle;
        [SerializeField] private Text _dialogDesc;

        private void Awake()
        {
            _buyToggle.onValueChanged.AddListener(on => { if (on) ShowList(true); });
            _sellToggle.onValueChanged.AddListener(on => { if (on) ShowList(false); });
            _buyButton.onClick.AddListener(() => Trade(_buyList, -1));
            _sellButton.onClick.AddListener(() => Trade(_sellList, 1));
            ShowList(!_sellToggle.isOn);
        }

        private void ShowList(bool buying)
        {
            _buyList.gameObject.SetActive(buying);
            _sellList.gameObject.SetActive(!buying);
            _buyButton.gameObject.SetActive(buying);
            _sellButton.gameObject.SetActive(!buying);
            ShowDialog(string.Empty, string.Empty);
        }

        public void ShowDialog(string title, string description)
        {
            _dialogTitle.text = title;
            _dialogDesc.text = description;
        }

        /// <summary>
        /// Buying pays the total and is refused when the silver held does not cover it; selling
        /// earns the total. Nothing chosen means nothing to trade.
        /// </summary>
        private void Trade(ShopListPanel list, int sign)
        {
            int total = list.GetTotalCost();
            if (total <= 0)
            {
                return;
            }

            var stats = PlayerStatManagerData.Instance.Stats;
            if (sign < 0 && stats.Get(GameStatType.銀兩).FinalValue < total)
            {
                ShowDialog("銀兩不足", $"需要 {total} 兩");
                return;
            }

            stats.Add(GameStatType.銀兩, sign * total);
            list.Deal();
            ShowDialog(sign < 0 ? "購買完成" : "賣出完成", $"{total} 兩");
        }
    }
}
