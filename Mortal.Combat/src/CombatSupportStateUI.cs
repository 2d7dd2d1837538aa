/*
 * Status-effect icon for support states. Setup stores the effect, sets the icon and count, then
 * waits for its MovePanel to return to origin. Cast raises the panel above its origin and
 * CastFinish moves it back. _isCast keeps these two alternating, so a repeated call does nothing.
 */
using Mortal.Core;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Mortal.Combat
{
    public class CombatSupportStateUI : CombatStateEffectUI
    {
        #region Variables
        [SerializeField,
            NaughtyAttributes.Label("預設圖示")]
        private Sprite _defaultIcon;
        [SerializeField]
        private float _castMoveY = 100;
        [SerializeField]
        private float _castDuration = 0.2f;
        [SerializeField]
        private Ease _castEase = Ease.Linear;
        [Header("物件")]
        [SerializeField,
            NaughtyAttributes.Label("圖示")]
        private Image _iconImage;
        [SerializeField,
            NaughtyAttributes.Label("次數文字")]
        private Text _countText;
        [SerializeField]
        private MovePanel _movePanel;
        #endregion 
        private bool _isCast;

        #region Methods
        /// <summary>
        /// 設定
        /// </summary>
        public override IEnumerator Setup(CombatStateEffect effect)
        {
            Effect = effect;
            SetIcon(); 
            UpdateEffect();
            // Started on this object and yielded, so Setup finishes only after the panel reaches
            // its origin.
            var coroutine = StartCoroutine(_movePanel.MoveToOrigin());
            yield return coroutine;
        }

        public override IEnumerator Cast()
        {
            // Cast is not an iterator, so the accessibility notice is sent as soon as Cast is
            // called, before the returned CastMove coroutine runs.
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.NotifyCombatSupportCast(this);
            return CastMove();
        }

        private IEnumerator CastMove()
        {
            if (!_isCast)
            {
                _isCast = true;
                Vector3 targetPos = _movePanel.OriginAnchoredPosition;
                // The lift is measured from the origin, not from the current position; an origin
                // at y 0 with _castMoveY 100 targets y 100 every time.
                targetPos.y += _castMoveY;
                yield return _movePanel.LocalMoveTo(targetPos, _castDuration, _castEase);
            }
        }

        public override IEnumerator CastFinish()
        {
            if (_isCast)
            {
                _isCast = false;
                yield return _movePanel.MoveToOrigin(_castDuration, _castEase);
            }
        }

        public override void UpdateEffect()
        {
            if(_countText == null)
            {
                return;
            }
            // A negative DisplayCount hides the count; 0 or more is shown as text.
            bool show = Effect.DisplayCount >= 0;
            _countText.gameObject.SetActive(show);
            if (show)
            {
                _countText.text = Effect.DisplayCount.ToString();
            }
        } 
        #endregion

        private void SetIcon()
        {
            if (_iconImage != null)
            {
                // Falls back to _defaultIcon when the effect has no icon; with no icon image
                // assigned, nothing changes.
                if (Effect.Icon == null)
                {
                    _iconImage.sprite = _defaultIcon;
                }
                else
                {
                    _iconImage.sprite = Effect.Icon;
                }
            }
        } 
    }
}
