/*
 * Shows or hides battle UI through canvas-group alpha alone, starting from GameLevelManager's
 * display flag when Start runs.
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

        /// <summary>
        /// 開啟/關閉 UI 顯示
        /// </summary>
        public void Show(bool show)
        {
            _canvasGroup.alpha = show ? 1 : 0;
        }
    }
}
