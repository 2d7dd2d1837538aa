/*
 * Writes one string into every legacy Text and TextMeshPro label listed, so one button can carry
 * several labels of either kind. SystemSettingPanel uses it to label resolution buttons.
 */
using UnityEngine;

namespace Mortal.Core
{
    public class TextButton : MonoBehaviour
    {
        [SerializeField, NaughtyAttributes.Label("Text")] private UnityEngine.UI.Text[] _text;
        [SerializeField, NaughtyAttributes.Label("TextMeshPro")] private TMPro.TextMeshProUGUI[] _tmpText;

        public void Setup(string text)
        {
            // A null array is skipped, and an empty one writes nothing.
            if (_text != null)
            {
                foreach (var child in _text)
                {
                    child.text = text;
                }
            }
            if (_tmpText != null)
            {
                foreach (var child in _tmpText)
                {
                    child.text = text;
                }
            }
        }
    }

}
