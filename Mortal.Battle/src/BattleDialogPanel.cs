/*
 * Shows one line of NPC text by switching the canvas group's alpha to fully visible, holds it for
 * a number of seconds inside a coroutine the caller runs, then hides it again. OnDestroy kills the
 * tween field if it holds one.
 */
using DG.Tweening;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Battle
{
    /// <summary>
    /// 顯示 NPC 對話
    /// </summary>
    public class BattleDialogPanel : MonoBehaviour
    {
        [SerializeField] private Text _text;
        [SerializeField] private CanvasGroup _canvasGroup;
        private Tween _tween;

        public IEnumerator Show(string text, float duration)
        {
            _text.text = text;
            _canvasGroup.alpha = 1f;
            // Visibility is a hard alpha switch, not a fade, so the text stays on screen until the
            // coroutine resumes.
            yield return new WaitForSeconds(duration);
            _canvasGroup.alpha = 0f;
        }
        private void OnDestroy()
        {
            if (_tween != null)
            {
                _tween.Kill();
            }
        }
    }
}
