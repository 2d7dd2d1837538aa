/*
 * Shows the total fate points, summing every library collection and every award assigned in the
 * inspector. The sum is computed once at Start, and UpdateData can be called again to refresh it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class FateAwardPanel : MonoBehaviour
    {
        [SerializeField]
        private LibraryItemCollection[] _libCollection;

        [SerializeField]
        private LibraryAwardData[] _awardData;

        [SerializeField]
        private Text _valueText;

        private void Start()
        {
            UpdateData();
        }

        public void UpdateData()
        {
            // With both arrays empty the label shows 0.
            int value = 0;
            foreach(var collect in _libCollection)
            {
                var fate = collect.GetFatePoint();
                value += fate;
            }
            foreach(var award in _awardData)
            {
                var fate = award.GetFataPoint();
                value += fate;
            }

            _valueText.text = value.ToString();
        }
    }
}
