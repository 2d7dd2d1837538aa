/*
 * Displays one facility. The localized name is set once in Awake. Each OnEnable refreshes the
 * income line and the tooltip text and hides the tooltip. The tooltip is then shown on pointer
 * enter or selection and hidden on exit or deselection, so mouse and keyboard/gamepad focus behave
 * alike.
 */
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class FacilityPanel : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        [SerializeField]
        private FacilityItemData _data;

        [SerializeField]
        private Text _nameText;

        [SerializeField]
        private Text _valueText;

        [SerializeField]
        private GameObject _tooltip;

        [SerializeField]
        private Text _tipText;

        /// <summary>
        /// Cached in Awake. Unity runs Awake before OnEnable on the same object, so UpdateStutus
        /// can use it.
        /// </summary>
        private LocalizationManager _localizationManager;

        private void Awake()
        {
            _localizationManager = LocalizationManager.Instance;

            var nameText = _localizationManager.LocaleResolver.GetString(_data.GetNameKey());
            _nameText.text = nameText;
        }

        private void OnEnable()
        {
            _tooltip.SetActive(false);
            // Recomputed on every enable, so income and level changes made while the panel was
            // hidden appear when it reopens.
            UpdateStutus();
        }

        private void Start()
        {
            
        }

        private void UpdateStutus()
        {
            int totalIncome = _data.GetTotalIncome();
            var valueFormat = _localizationManager.LocaleResolver.GetString("Facility/Title/AddMoney");
            // The localized format receives the total income as {0}.
            _valueText.text = string.Format(valueFormat, totalIncome);

            string tipText = "";
            if (_data.IsActive())
            {
                var stringBuilder = new StringBuilder();
                var nameText = _localizationManager.LocaleResolver.GetString(_data.GetNameKey());
                // Builds a header such as 【Name】LV3. AppendLine puts the header and the effect
                // text on separate lines of the tooltip.
                var nameWithLevel = string.Format("【{0}】LV{1}", nameText, _data.GetLevel());
                stringBuilder.AppendLine(nameWithLevel);
                var effectText = _localizationManager.LocaleResolver.GetString(_data.GetEffectKey());
                stringBuilder.AppendLine(effectText);

                tipText = stringBuilder.ToString();
            }
            else
            {
                // An inactive facility shows only a fixed localized message, without name or
                // level.
                tipText = _localizationManager.LocaleResolver.GetString("Facility/Title/Disable");
            }
            _tipText.text = tipText;
        }

        public void OnDeselect(BaseEventData eventData)
        {
            _tooltip.SetActive(false);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _tooltip.SetActive(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _tooltip.SetActive(false);
        }

        public void OnSelect(BaseEventData eventData)
        {
            _tooltip.SetActive(true);
        }
    }
}
