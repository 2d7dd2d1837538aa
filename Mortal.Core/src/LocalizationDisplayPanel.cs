/*
 * Each time it is enabled, picks between two sets of objects by language. Chinese shows the
 * vertical set and hides the horizontal one, and any other language does the reverse. In both
 * branches, hiding happens before showing.
 */
using UnityEngine;

namespace Mortal.Core
{
    public class LocalizationDisplayPanel : MonoBehaviour
    {
        [SerializeField]
        private GameObject[] _verticalObjects;
        [SerializeField]
        private GameObject[] _horizontalObjects;

        private void OnEnable()
        {
            if (SystemSettings.IsChineseLanguage)
            {
                foreach (var item in _horizontalObjects)
                {
                    item.SetActive(false);
                }

                foreach (var item in _verticalObjects)
                {
                    item.SetActive(true);
                }
            }
            else
            {
                foreach (var item in _horizontalObjects)
                {
                    item.SetActive(true);
                }

                foreach (var item in _verticalObjects)
                {
                    item.SetActive(false);
                }
            }
        }
    }
}
