/*
 * Moves UI selection to the chosen control when the panel opens, so keyboard or gamepad navigation
 * starts there.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class ConfirmSavePanel : MonoBehaviour
    {
        [SerializeField]
        private Selectable _defaultSelectable;

        public void OnPanelOpen()
        {
            _defaultSelectable.Select();
        }
    }
}
