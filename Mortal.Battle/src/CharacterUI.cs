/*
 * Shows or hides the character's status bar by toggling its GameObject.
 */
using UnityEngine;

namespace Mortal.Battle {
    public class CharacterUI : MonoBehaviour
    {
        [SerializeField] private Transform _statusBar;

        public void ShowStatusBar(bool show)
        {
            _statusBar.gameObject.SetActive(show);
        }
    }
}
