/*
 * Moves this RectTransform to the _positonList entry chosen by SystemSettings.DialogUISize. It
 * checks every frame and applies a position only when the setting changes. The setting must be a
 * valid index, so a list of 3 positions accepts 0 to 2.
 */
using UnityEngine;

namespace Mortal.Core
{
    public class DialogUISizePosition : MonoBehaviour
    {
        [SerializeField]
        private Vector2[] _positonList;

        private RectTransform _rectTransform;

        private int _size;

        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
        }

        private void Update()
        {
            var newSize = SystemSettings.DialogUISize;
            if (_size != newSize)
            {
                _size = newSize;
                var pos = _positonList[newSize];
                _rectTransform.localPosition = new Vector3(pos.x, pos.y, 0f);
            }
        }
    }
}
