/*
 * Shows a localized combo count on a UI text and punches its anchored position with a DOTween
 * tween for each positive combo, hiding the object when the combo is zero or less. Setup runs as a
 * coroutine, and the stored tween handle keeps a new punch from starting while one is still
 * active.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

using Mortal.Core;
using Mortal.Combat;
using OBB.Framework;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Combat
{
    public class CombatAttackComboText : MonoBehaviour
    {
        /// <summary>
        /// Punch offset, duration, vibrato and elasticity go unchanged to DOPunchAnchorPos in
        /// Setup.
        /// </summary>
        [SerializeField] Vector2 _punch = Vector2.zero;
        [SerializeField] float _duration = 1f;
        [SerializeField] int _vibrato = 10;
        [SerializeField] float _elasticity = 1f;

        [SerializeField]
        Text _text = null;

        RectTransform _rectTransform;
        /// <summary>
        /// Handle of the most recent punch, checked in Setup.
        /// </summary>
        Tween _tween;

        void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
        }

        void Start()
        {
            gameObject.SetActive(false);
        }

        public IEnumerator Setup(int combo)
        {
            if (combo > 0) 
            {
                var text = LocalizationManager.Instance.LocaleResolver.GetString("CombatInfo/combo");
                // The combo value fills placeholder {0} of the localized pattern; combo 3 puts 3
                // there.
                var str = string.Format(text, combo);
                _text.text = str;
                if (!gameObject.activeSelf) gameObject.SetActive(true);
                // While a punch is still active, only the text changes, so punches never overlap.
                if (_tween != null && _tween.active) yield break;
                _tween = _rectTransform.DOPunchAnchorPos(_punch, _duration, _vibrato, _elasticity, false);
            }
            else
            {
                // Zero or negative combos hide the counter.
                gameObject.SetActive(false);
            }

            yield return null;
        }
    }
}
