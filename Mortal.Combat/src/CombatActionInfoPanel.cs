/*
 * Shows one combat action's name on a panel that slides and fades in. Setup resets the panel to
 * transparent and its standby position, clears the info line, and writes the name into both a
 * normal and a hover text, sizing the font by name length. Hover then swaps which of the two texts
 * is visible. FadeIn and FadeOut are coroutines for a caller to run after Setup. SetActionInfoText
 * can rewrite the info line at any time.
 */
using DG.Tweening;
using Mortal.Core;
using NaughtyAttributes;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Combat
{
    public class CombatActionInfoPanel : MonoBehaviour
    {
        [SerializeField, Label("圖示素材")] SpriteCollectionData _iconData;
        [SerializeField, Label("Normal 文字")] Text _normalText;
        [SerializeField, Label("Hover 文字")] Text _hoverText;
        [SerializeField, Label("資訊")] Text _infoText;
        /// <summary>
        /// Font sizes are picked by name length in SetActionInfo: up to 2 characters uses the
        /// first, 3 to 4 the second, and 5 or more the third.
        /// </summary>
        [SerializeField, Label("字體尺寸1")] int _fontSize_1 = 55;
        [SerializeField, Label("字體尺寸2")] int _fontSize_2 = 35;
        [SerializeField, Label("字體尺寸3")] int _fontSize_3 = 27;

        [SerializeField] MovePanel _movePanel = null;
        [SerializeField] CanvasGroup _canvasGroup = null;
        /// <summary>
        /// FadeIn and FadeOut both use this duration; only FadeIn uses the ease.
        /// </summary>
        [SerializeField] float _fadeInDuration = 0.25f;
        [SerializeField] Ease _fadeInEase = Ease.Linear;

        private void Awake()
        {
            // The panel starts transparent and at standby, so nothing shows before a FadeIn.
            ResetStatus();
        }

        /// <summary>
        /// 設置資料
        /// </summary>
        public void Setup(string actionName)
        {
            // A reused panel goes back to transparent and standby here. SetActionInfo then makes
            // the normal text visible again after an earlier Hover.
            ResetStatus();

            _infoText.text = "";
            SetActionInfo(actionName);
        }

        /// <summary>
        /// 設置行動訊息
        /// </summary>
        /// <param name="text"></param>
        public void SetActionInfoText(string text)
        {
            _infoText.text = text;
        }

        /// <summary>
        /// 轉成 Hover 顯示
        /// </summary>
        public void Hover()
        {
            _normalText.gameObject.SetActive(false);
            _hoverText.gameObject.SetActive(true);
        }

        /// <summary>
        /// 按鈕淡入
        /// </summary>
        public IEnumerator FadeIn()
        {
            // The slide and the fade start together. The routine waits for the slide first, then
            // waits for the fade only if its tween is still running, so it ends once both are
            // done.
            Coroutine moveRoutine = StartCoroutine(_movePanel.MoveToOrigin(_fadeInDuration, _fadeInEase, false));
            var alpha = _canvasGroup.DOFade(1f, _fadeInDuration);
            yield return moveRoutine;
            if (alpha.active) yield return alpha.WaitForCompletion();
        }

        /// <summary>
        /// 按鈕淡出
        /// </summary>
        public IEnumerator FadeOut()
        {
            // Only the alpha changes; the panel stays where FadeIn moved it until the next
            // ResetStatus.
            Tweener tween = _canvasGroup.DOFade(0f, _fadeInDuration);
            if (tween.active) yield return tween.WaitForCompletion();
        }

        /// <summary>
        /// 初始化狀態
        /// </summary>
        private void ResetStatus()
        {
            _canvasGroup.alpha = 0f;
            _movePanel.ResetToStandby();
        }

        /// <summary>
        /// 設置行動名稱
        /// </summary>
        /// <param name="text"></param>
        private void SetActionInfo(string text)
        {
            int length = text.Length;
            int fontSize = 0;
            // With the default sizes, a 3-character name falls in the 3–4 range and gets 35, and a
            // 6-character name gets 27.
            if (length <= 2) fontSize = _fontSize_1;
            else if (length > 2 && length <= 4) fontSize = _fontSize_2;
            else fontSize = _fontSize_3;

            _normalText.text = text;
            _normalText.fontSize = fontSize;
            _normalText.gameObject.SetActive(true);

            _hoverText.text = text;
            _hoverText.fontSize = fontSize;
            _hoverText.gameObject.SetActive(false);
        }

    }
}
