/*
 * Plays a skill cut-in in two steps the caller runs in order. Setup loads the avatar and the
 * localized skill name and makes the three graphics transparent. Show, a coroutine, then turns on
 * the background animator, waits, fades the graphics in together, holds, and fades the whole
 * canvas group out. OnDestroy kills any sequence or tween still held, so they stop touching this
 * object once it is gone.
 */
using DG.Tweening;
using Mortal.Core;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Battle
{
    /// <summary>
    /// 顯示角色施放技能演出的 Panle 物件
    /// </summary>
    public class BattleSkillCutPanel : MonoBehaviour
    {
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private Animator _backAnimator;
        [SerializeField] private Image _imageAvatar;
        [SerializeField] private Text _titleText;
        [SerializeField] private Text _dialogText;
        [SerializeField] private float _backDuration = 0.2f;
        [SerializeField] private float _fadeDuration = 0.1f;
        [SerializeField] private float _waitSeconds = 1f;
        [SerializeField] private float _fadeoutDuration = 1f;
        private Sequence _sequence;
        private Tween _tween;

        /// <summary>
        /// var panel = Instantiate();
        /// panel.Setup();
        /// StartCoroutine(panel.Show());
        /// </summary>
        /// <param name="avatar"> 角色圖片 </param>
        /// <param name="key"> 技能 </param>
        public void Setup(Sprite avatar, string key)
        {
            // The background stays inactive until Show, so its animator starts when the cut-in
            // begins rather than at Setup.
            _backAnimator.gameObject.SetActive(false);
            _imageAvatar.sprite = avatar;
            // The key is appended to a fixed prefix to form the lookup key; for example, key
            // "Slash" looks up "BattleSkill/Name/Slash".
            _titleText.text = LocalizationManager.Instance.LocaleResolver.GetString("BattleSkill/Name/" + key);
            _dialogText.text = "";

            // A zero-duration DOFade sets alpha to 0 at once, so the fades in Show start from
            // fully transparent.
            _imageAvatar.DOFade(0f, 0f);
            _titleText.DOFade(0f, 0f);
            _dialogText.DOFade(0f, 0f);
        }

        /// <summary>
        /// Panle 顯示/演出
        /// </summary>
        public IEnumerator Show()
        {
            _backAnimator.gameObject.SetActive(true);
            yield return new WaitForSeconds(_backDuration);
            // Join runs all three fades at the same time, so the sequence lasts one _fadeDuration.
            // With the defaults the whole Show takes 0.2 + 0.1 + 1 + 1 = 2.3 s.
            _sequence = DOTween.Sequence();
            _sequence.Join(_imageAvatar.DOFade(1f, _fadeDuration));
            _sequence.Join(_titleText.DOFade(1f, _fadeDuration));
            _sequence.Join(_dialogText.DOFade(1f, _fadeDuration));
            yield return _sequence.WaitForCompletion();
            yield return new WaitForSeconds(_waitSeconds);
            // This fade acts on the canvas group, so everything under the panel dims together.
            _tween = _canvasGroup.DOFade(0f, _fadeoutDuration);
            yield return _tween.WaitForCompletion();
        }

        private void OnDestroy()
        {
            if (_sequence != null)
            {
                _sequence.Kill();
            }
            if (_tween != null)
            {
                _tween.Kill();
            }
        }
    }
}
