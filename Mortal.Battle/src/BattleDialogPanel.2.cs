/*
 * Shows a line of battle dialog by making its canvas group opaque, waiting the given number of
 * seconds, then hiding it again; callers run Show as a coroutine and can yield on it.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Battle
{
    public class BattleDialogPanel : MonoBehaviour
    {
        [SerializeField] private Text        _text;
        [SerializeField] private CanvasGroup _canvasGroup;

        private Tween _tween;
        
        public IEnumerator Show(string text, float duration)
        {
            _text.text = text;
            _canvasGroup.alpha = 1f;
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
