/*
 * Shows a given string on a UI Text component assigned in the Inspector.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Battle
{
    public class OutsideDialogue : MonoBehaviour {
        [SerializeField] Text _text;

        void Start() {
        }

        public void SetText(string text) {
            _text.text = text;
        }
    }
}
