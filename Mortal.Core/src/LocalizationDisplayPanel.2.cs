/*
 * Each time the panel is enabled, it switches between two layouts of the same panel. When
 * SystemSettings reports Chinese, the vertical objects are shown and the horizontal ones hidden;
 * for any other language it is the reverse.
 */
using UnityEngine;

namespace Mortal.Core
{
    public class LocalizationDisplayPanel: MonoBehaviour
    {
        [SerializeField]
        private GameObject[] _verticalObjects;

        [SerializeField]
        private GameObject[] _horizontalObjects;

        /// <summary>
        /// The layout is chosen only on enable, so a language change shows up the next time the
        /// panel is enabled.
        /// </summary>
        private void OnEnable()
        {
            if (SystemSettings.IsChineseLanguage)
            {
                foreach (var o in _horizontalObjects)
                {
                    o.SetActive(false);
                }

                foreach (var o in _verticalObjects)
                {
                    o.SetActive(true);
                }
            }
            else
            {
                foreach (var o in _horizontalObjects)
                {
                    o.SetActive(true);
                }

                foreach (var o in _verticalObjects)
                {
                    o.SetActive(false);
                }
            }
        }
    }
}
