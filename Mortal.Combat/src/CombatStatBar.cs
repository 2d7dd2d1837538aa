/*
 * Two-layer progress bar: _normalImage shows the current ratio and _backImage trails behind it to
 * show the recent change. Setup sets the label, then grows the normal fill gradually on a rise or
 * snaps it down on a fall. It then toggles the full overlay and drains the back fill down to
 * match. Pointer hover shows and hides an optional tip panel.
 */
using Mortal.Core;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mortal.Combat
{
    public class CombatStatBar : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        #region Variables
        [SerializeField,
            NaughtyAttributes.Label("背景圖片")]
        private Image _backImage;
        [SerializeField,
            NaughtyAttributes.Label("正常圖片")]
        private Image _normalImage;
        [SerializeField,
            NaughtyAttributes.Label("滿條圖片")]
        private Image _progressFullImage;
        [SerializeField,
            NaughtyAttributes.Label("數值")]
        private Text _valueText;
        [SerializeField]
        private CommonPanel _tipPanel;
        [SerializeField]
        private Text _tipText;
        #endregion

        #region LifeCycle
        private void Awake()
        {
            // Both fills start empty, so the first Setup with a non-negative value takes the
            // rising path from 0.
            _backImage.fillAmount = 0f;
            _normalImage.fillAmount = 0f;
            _valueText.text = "";
            _progressFullImage.gameObject.SetActive(false);
            SetTipText("");
        } 
        #endregion

        #region Method
        /// <summary>
        /// 設定數值變更
        /// </summary>
        /// <param name="value">數值</param>
        /// <param name="max">最大值</param>
        public IEnumerator Setup(int value, int max)
        {
            float currentNormal = _normalImage.fillAmount;
            string valueString = $"{value.ToString()}/{max.ToString()}";
            _valueText.text = valueString;
            // The back layer is reset to the old normal fill before the normal layer changes, so
            // on a drop it keeps showing the lost part. For example, going from 0.8 to 30/100
            // leaves back at 0.8 and normal at 0.3.
            _backImage.fillAmount = currentNormal;
            float newFillAmount = value * 1f / max;
            if (newFillAmount >= currentNormal)
            {
                yield return IncreaseNormalAmount(newFillAmount);
            }
            else
            {
                _normalImage.fillAmount = newFillAmount;
            }
            if (newFillAmount >= 1f)
            {
                if (!_progressFullImage.gameObject.activeSelf)
                {
                    _progressFullImage.gameObject.SetActive(true);
                }
            }
            else
            {
                if (_progressFullImage.gameObject.activeSelf)
                {
                    _progressFullImage.gameObject.SetActive(false);
                }
            }
            yield return DecreaseBackAmount();

        }

        public void SetTipText(string text)
        {
            if (_tipText)
            {
                _tipText.text = text;
            }
        }
        #endregion

        #region Corotuine
        private IEnumerator IncreaseNormalAmount(float newAmount)
        {
            float speed = 1.5f;
            // Image fill amounts are kept within 0 to 1, so the target is capped at 1 and a ratio
            // above 1 still ends the loop. At 1.5 per second, going from 0.3 to 0.8 takes about a
            // third of a second.
            while (_normalImage.fillAmount < Mathf.Min(newAmount, 1f))
            {
                float newValue = _normalImage.fillAmount + Time.deltaTime * speed;
                // The clamp stops the last frame from overshooting, so the loop ends exactly at
                // newAmount, or at full for a value above it.
                newValue = Mathf.Clamp(newValue, 0f, newAmount);
                _normalImage.fillAmount = newValue;
                yield return null;
            }
        }

        /// <summary>
        /// 減少背景到正常值
        /// </summary>
        private IEnumerator DecreaseBackAmount()
        {
            float speed = 1.5f;
            if (_backImage.fillAmount > _normalImage.fillAmount)
            {
                // The 0.2 second pause happens only when there is something to drain. Draining
                // from 0.8 to 0.3 at 1.5 per second then takes about a third of a second.
                yield return new WaitForSeconds(0.2f);
            }
            while (_backImage.fillAmount > _normalImage.fillAmount)
            {
                _backImage.fillAmount -= Time.deltaTime * speed;
                yield return null;
            }
            // Per-frame subtraction usually overshoots below the normal fill, so this final
            // assignment snaps it back to match exactly.
            _backImage.fillAmount = _normalImage.fillAmount;
        }
        #endregion

        #region Interface
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_tipPanel)
            {
                _tipPanel.Show(true);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (_tipPanel)
            {
                _tipPanel.Show(false);
            }
        }
        #endregion
    }
}
