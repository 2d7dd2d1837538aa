using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Story
{
    /// <summary>
    /// One list of the shop: its rows are the goods placed under it, and the total text shows what
    /// the counts chosen in them cost together.
    /// </summary>
    public class ShopListPanel : MonoBehaviour
    {
        [SerializeField] private Text _totalText;

        public List<ShopItemPanel> CurrentList => GetComponentsInChildren<ShopItemPanel>().ToList();

        public int GetTotalCost()
        {
            return CurrentList.Sum(item => item.Cost * item.CurrentCount);
        }

        public void UpdateTotal()
        {
            _totalText.text = GetTotalCost().ToString();
        }

        /// <summary>
        /// The chosen counts leave each row's stock and the counts start again from zero.
        /// </summary>
        public void Deal()
        {
            foreach (var item in CurrentList)
            {
                item.Deal();
            }

            UpdateTotal();
        }
    }
}
