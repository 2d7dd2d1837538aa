/*
 * Shows or hides the battle display by setting its canvas group alpha; on Start it follows the
 * level manager's DisplayUI flag.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class BattleDisplayCanvas : MonoBehaviour
    {
        [SerializeField] private CanvasGroup _canvasGroup;

        private void Start()
        {
            Show(GameLevelManager.Instance.DisplayUI);
        }

        public void Show(bool show)
        {
            _canvasGroup.alpha = show ? 1f : 0f;
        }
    }
}
