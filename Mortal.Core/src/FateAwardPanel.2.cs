/*
 * Sums the fate points reported by each library collection and each award entry, and shows the
 * total as plain text. This happens in Start and again whenever UpdateData is called.
 */
using Mortal.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class FateAwardPanel : MonoBehaviour
    {
        [SerializeField] private LibraryItemCollection[] _libCollection;
        [SerializeField] private LibraryAwardData[] _awardData;

        [SerializeField] private Text _valueText;

        /// <summary>
        /// Empty arrays give "0". Collections worth 3 and 5 and one award worth 2 show "10".
        /// </summary>
        public void UpdateData() {
            int point = 0;
            foreach(var item in _libCollection) {
                var itemPoint = item.GetFatePoint();
                point += itemPoint;
            }

            foreach(var item in _awardData) {
                var itemPoint = item.GetFataPoint();
                point += itemPoint;
            }

            _valueText.text = point.ToString();
        }
        
        private void Start() {
            UpdateData();
        }
    }
}
