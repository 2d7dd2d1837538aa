/*
 * Sets the text of one serialized UI Text component.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class TextPanel : MonoBehaviour
    {
        [SerializeField] private Text _text;

        public void SetText(string text)
        {
            _text.text = text;
        }
    }
}
