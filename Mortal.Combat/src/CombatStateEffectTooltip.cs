/*
 * Tooltip for a CombatStateEffect: SetText fills the title and remaining rounds, and Show toggles
 * visibility through the CanvasGroup alpha while the object stays active. Awake needs a
 * CanvasGroup and a Canvas on the same object.
 */
using Mortal.Core;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Combat
{
    public class CombatStateEffectTooltip : MonoBehaviour
    {
        #region Variables
        private CanvasGroup _canvasGroup;
        [SerializeField]
        private string _sortingLayer = "Default";
        [SerializeField]
        private Text _titleText;
        [SerializeField]
        private Text _roundText;
        [SerializeField]
        private Text _text;
        #endregion

        #region LifeCycle
        private void Awake()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            _canvasGroup.alpha = 0f;
            // Applies the sorting layer chosen in the inspector to this object's Canvas.
            GetComponent<Canvas>().sortingLayerName = _sortingLayer;
        } 
        #endregion

        #region Method
        /// <summary>
        /// 顯示 Tip
        /// </summary>
        /// <param name="show"></param>
        public void Show(bool show)
        {
            _canvasGroup.alpha = show ? 1f : 0f;
        }

        /// <summary>
        /// 設定型態倒數回合
        /// </summary>
        public void SetText(CombatStateEffect effect)
        {
            var localeResolver = LocalizationManager.Instance.LocaleResolver;
            string title = localeResolver.GetString(effect.GetNameKey());
            var round = effect.RemainRounds;
            var builder = new StringBuilder();
            _text.text = builder.ToString();
            _titleText.text = title;
            // A RemainRounds of -1 shows as an infinity sign; any other value, including 0, is
            // printed as a number.
            _roundText.text = round == -1 ? "∞" : round.ToString();
        }
        #endregion
    }
}
