/*
 * Each frame, reads the dialog size setting and rescales this RectTransform in X and Y by the
 * matching _scaleList entry. The scale is written only when the setting differs from the last
 * value applied.
 */
using UnityEngine;

namespace Mortal.Core
{
    public class DialogUISizeScale : MonoBehaviour
    {
        [SerializeField]
        private float[] _scaleList;

        private RectTransform _rectTransform;

        /// <summary>
        /// Holds the last size applied. The setting is used directly as an index into _scaleList,
        /// so every possible setting must be a valid index there.
        /// </summary>
        private int _size;

        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
        }

        private void Update()
        {
            var size = SystemSettings.DialogUISize;
            if (_size != size)
            {
                _size = size;
                float scale = _scaleList[size];
                _rectTransform.localScale = new Vector3(scale, scale, 1f);
            }
        }
    }
}
