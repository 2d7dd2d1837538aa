/*
 * Generic list button that shows a label and reports its stored index and GameObject through
 * OnClick when pressed.
 */
namespace Mortal.Core
{
    using UnityEngine;
    using UnityEngine.UI;

    public class TestVFXButton : MonoBehaviour
    {
        [SerializeField]
        private Text _text;
        [SerializeField]
        private Button _button;

        private int _index;

        private void Awake()
        {
            // The Button is assigned in the inspector; it is not looked up on the same object.
            this._button.onClick.AddListener(this.ButtonClick);
        }

        private void ButtonClick()
        {
            this.OnClick(this._index, this.gameObject);
        }

        public void Setup(string text, int index)
        {
            this._text.text = text;
            // The index is supplied by the creator so the handler can map back to its own data
            // array.
            this._index = index;
        }

        /// <summary>
        /// Starts with an empty handler, so raising the event works even with no subscribers.
        /// </summary>
        public event System.Action<int, GameObject> OnClick = (a, b) =>
        {
        };
    }
}
