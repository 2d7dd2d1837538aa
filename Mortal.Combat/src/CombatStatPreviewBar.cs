/*
 * Shows a cost preview, set at once without animation: the back fill marks the current ratio and
 * the normal fill marks the ratio after adding cost.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mortal.Combat
{
    public class CombatStatPreviewBar : MonoBehaviour
    {
        #region Variables
        [SerializeField]
        private Image _backImage;
        [SerializeField]
        private Image _normalImage;
        #endregion

        #region Lifecycle
        private void Awake()
        {
            _backImage.fillAmount = 1f;
            _normalImage.fillAmount = 1f;
        }
        #endregion

        #region Method
        /// <summary>
        /// 設定預估數值
        /// </summary>
        /// <param name="current">現值</param>
        public void Setup(int current, int max, int cost)
        {
            float backFill = current * 1f / max;
            _backImage.fillAmount = backFill;
            // Cost is added, so a spend must come in negative; e.g. current 40, max 100 and cost
            // -10 give back 0.4 and normal 0.3.
            float normalFill = (current + cost) * 1f / max;
            _normalImage.fillAmount = normalFill;
        }
        #endregion
    }
}
