/*
 * Plays a skill cut-in. Setup must run first: it loads the avatar, the localized skill name and an
 * empty dialog line, and makes all three transparent. Show then turns on the background animator,
 * waits, fades the three in together, holds, and fades the whole canvas group out. Callers yield
 * on Show to wait for the whole cut-in. OnDestroy kills the running tweens so they do not touch
 * destroyed UI.
 */
using System.Collections;
using DG.Tweening;
using Mortal.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Battle
{
    public class BattleSkillCutPanel : MonoBehaviour
    {
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private Animator _backAnimator;
        [SerializeField] private Image _imageAvatar;
        [SerializeField] private Text  _titleText;
        [SerializeField] private Text  _dialogText;

        [SerializeField] private float _backDuration = 0.2f;
        [SerializeField] private float _fadeDuration = 0.1f;
        [SerializeField] private float _waitSeconds    = 1f;
        [SerializeField] private float _fadeoutDuration    = 1;
        private Sequence _sequence;

        private Tween _tween;
        
        public void Setup(Sprite avatar, string key)
        {
            _backAnimator.gameObject.SetActive(false);

            _imageAvatar.sprite = avatar;
            _titleText.text     = LocalizationManager.Instance.LocaleResolver.GetString("BattleSkill/Name/" + key);
            _dialogText.text    = "";
            // Zero-duration fades set alpha to 0 at once, so the fade-in in Show starts from
            // transparent.
            _imageAvatar.DOFade(0, 0);
            _titleText.DOFade(0, 0);
            _dialogText.DOFade(0, 0);
        }

        public IEnumerator Show()
        {
            _backAnimator.gameObject.SetActive(true);
            yield return new WaitForSeconds(_backDuration);
            
            // Join adds each fade at the start of the sequence, so all three run in parallel over
            // _fadeDuration.
            _sequence = DOTween.Sequence();
            _sequence.Join(_imageAvatar.DOFade(1, _fadeDuration));
            _sequence.Join(_titleText.DOFade(1, _fadeDuration));
            _sequence.Join(_dialogText.DOFade(1, _fadeDuration));
            yield return _sequence.WaitForCompletion();
            yield return new WaitForSeconds(_waitSeconds);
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
