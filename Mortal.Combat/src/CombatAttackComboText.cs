/*
 * Displays a localized combo count and punches its anchored position on each update. It hides
 * itself on Start and whenever Setup receives a combo of zero or less.
 */
using DG.Tweening;
using Mortal.Core;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Combat
{
    public class CombatAttackComboText : MonoBehaviour
    {
        [SerializeField] Text _text;
        [SerializeField] Vector2 _punch = Vector2.zero;
        [SerializeField] float _duration = 1f;
        [SerializeField] int _vibrato = 10;
        [SerializeField] float _elasticity = 1f;

        RectTransform _rectTransform;
        Tween _tween;

        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
        }

        private void Start()
        {
            gameObject.SetActive(false);
        }

        public IEnumerator Setup(int combo)
        {
            if (combo > 0)
            {
                string text = Mortal.Core.LocalizationManager.Instance.LocaleResolver.GetString("CombatInfo/combo");
                // The localized pattern is filled with the combo count as format argument 0.
                text = string.Format(text, combo);
                _text.text = text;
                if (!gameObject.activeSelf) gameObject.SetActive(true);

                //是否已在執行中？
                if (_tween != null && _tween.active == true) yield break;

                // This line is reached only when no earlier punch is active. While one is running,
                // the text still changes but no second punch starts, so offsets don't stack.
                _tween = _rectTransform.DOPunchAnchorPos(_punch, _duration, _vibrato, _elasticity, false);
            }
            else
            {
                gameObject.SetActive(false);
            }

            yield return null;
        }

    }
}
