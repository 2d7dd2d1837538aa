/*
 * Reusable button that reports its index and game object through OnClick when clicked; Setup sets
 * the label and the index.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class TestVFXButton : MonoBehaviour
    {
        [SerializeField]
        private Text _text;

        [SerializeField]
        private Button _button;

        private int _index;

        /// <summary>
        /// Starting with an empty handler lets ButtonClick raise the event without a null check
        /// when nothing has subscribed.
        /// </summary>
        public event Action<int, GameObject> OnClick = (a, b) => { };

        private void Awake()
        {
            _button.onClick.AddListener(ButtonClick);
        }

        private void ButtonClick()
        {
            OnClick(_index, this.gameObject);
        }

        public void Setup(string text, int index)
        {
            _text.text = text;
            _index = index;
        }
    }
}
