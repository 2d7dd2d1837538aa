/*
 * Runs the pre-battle ready screen. Setup writes the localized enemy name, opens the panel and
 * starts FadeIn, which slides both masks in and fades the container up. The start button runs
 * FadeOut and tells GameLevelManager that the ready screen is closed. The inner-panel handlers
 * turn the start button's input off and back on, and refresh the skill key labels when an inner
 * panel closes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Mortal.Core;

namespace Mortal.Battle
{
    /// <summary>
    /// 準備面板
    /// </summary>
    public class ReadyPanel : MonoBehaviour
    {
        [SerializeField] Text _enemyNameText;
        [SerializeField] GameObject _victoryTimeout;
        [SerializeField] GameObject _victoryDefeat;

        [SerializeField] Button _startButton;

        [SerializeField] CommonPanel _commonPanel;
        [SerializeField] MovePanel _topMask;
        [SerializeField] MovePanel _bottomMask;
        [SerializeField] CanvasGroup _container;
        [SerializeField] Selectable _defaultSelectable;
        [SerializeField] SetSkillButton[] _setSkillButtons;

        private void Awake()
        {
            // The container starts fully transparent, so it stays hidden until FadeIn runs.
            _container.alpha = 0;
            _startButton.onClick.AddListener(StartButtonClick);
        }

        private void StartButtonClick()
        {
            StartCoroutine(FadeOut());
            // The flag is set right away, while the fade-out coroutine is still running.
            GameLevelManager.Instance.IsCloseReady = true;
        }

        /// <summary>
        /// 設定準備頁面
        /// </summary>
        /// <param name="data">戰鬥資料</param>
        public void Setup(BattleLevel data)
        {
            var lacale = LocalizationManager.Instance.LocaleResolver;
            _enemyNameText.text = lacale.GetString(data.GetNameKey());

            _victoryTimeout.SetActive(false);
            _victoryDefeat.SetActive(false);

            _commonPanel.Show(true);
            
            StartCoroutine(FadeIn());
        }

        private IEnumerator FadeIn()
        {
            // The three animations run at the same time, and the waits finish when the slowest one
            // ends.
            var top = StartCoroutine(_topMask.MoveToOrigin(false));
            var bottom = StartCoroutine(_bottomMask.MoveToOrigin(false));
            var main = StartCoroutine(FadeInMain());

            yield return top;
            yield return bottom;
            yield return main;
        }

        private IEnumerator FadeOut()
        {
            var top = StartCoroutine(_topMask.MoveToStandby(false));
            var bottom = StartCoroutine(_bottomMask.MoveToStandby(false));
            var main = StartCoroutine(FadeOutMain());

            yield return top;
            yield return bottom;
            yield return main;

            // The panel is hidden only after the masks have left and the container has faded out.
            _commonPanel.Show(false);
        }

        private IEnumerator FadeInMain()
        {
            yield return _container.DOFade(1, 0.75f).WaitForCompletion();
        }

        private IEnumerator FadeOutMain()
        {
            var seq = DOTween.Sequence();
            // The squash to zero height takes 0.5 s and the fade takes 0.75 s. Because both are
            // joined, the sequence ends at 0.75 s.
            seq.Join(_container.transform.DOScale(new Vector3(2, 0, 1), 0.5f));
            seq.Join(_container.DOFade(0, 0.75f));
            yield return seq.WaitForCompletion();
        }

#region Animation Event
        public void OnPanelOpen()
        {
            _defaultSelectable.Select();
        }

        public void OnInnerPanelOpen()
        {
            // Turns off the start button's InputButton while an inner panel is open.
            _startButton.GetComponent<InputButton>().SetActive(false);
        }

        public void OnInnerPanelClose()
        {
            _startButton.GetComponent<InputButton>().SetActive(true);
            // Reads the key labels again from the current bindings, so a binding changed in the
            // inner panel is shown.
            UpdateSetSkillButtonKeyInfo();
        }

        private void UpdateSetSkillButtonKeyInfo()
        {
            foreach (var item in _setSkillButtons)
            {
                item.UpdateKeyInfo();
            }
        }        
#endregion        
    }
}
