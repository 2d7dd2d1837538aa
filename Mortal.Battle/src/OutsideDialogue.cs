/*
 * Holds a Text component and lets other code replace the line it shows.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Battle
{
    public class OutsideDialogue : MonoBehaviour
    {

        [SerializeField] Text _text;

        private void Start()
        {
            
        }

        public void SetText(string text)
        {
            _text.text = text;
        }
    }
}
