/*
 * Shows one facility's entry: its localized name, its income and a tooltip. The name is resolved
 * once in Awake, while the income text and tooltip text are rebuilt each time the panel is
 * enabled. The tooltip is shown while the panel is hovered or selected and hidden on exit, on
 * deselect and on enable.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Text;

namespace Mortal.Core
{
    public class FacilityPanel : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        [SerializeField] private FacilityItemData _data;
        [SerializeField] private Text _nameText;
        [SerializeField] private Text _valueText;
        [SerializeField] private GameObject _tooltip;
        [SerializeField] private Text _tipText;

        private LocalizationManager _localizationManager;

        private void Awake() {
            _localizationManager = LocalizationManager.Instance;
            var name = _localizationManager.LocaleResolver.GetString(_data.GetNameKey());
            _nameText.text = name;
        }

        private void OnEnable() {
            // Hidden on enable, so a tooltip left open when the panel was disabled doesn't show up
            // again.
            _tooltip.SetActive(false);
            UpdateStutus();
        }

        private void Start() {
        }

        private void UpdateStutus() {
            var income = _data.GetTotalIncome();
            var addMoneyFormat = _localizationManager.LocaleResolver.GetString("Facility/Title/AddMoney");
            // The localized string is used as a composite format with the income as argument {0}.
            // A format without {0} shows only its fixed text.
            _valueText.text = string.Format(addMoneyFormat, income);

            var tipString = "";
            // An active facility gets a two-line tip: a title and then the effect text. A name X
            // at level 3 gives the title "【X】LV3". AppendLine leaves a trailing newline. An
            // inactive facility shows the localized disabled text instead.
            if(_data.IsActive()) {
                StringBuilder sb = new StringBuilder();
                var facilityName = _localizationManager.LocaleResolver.GetString(_data.GetNameKey());
                var titleString = string.Format("【{0}】LV{1}", facilityName, _data.GetLevel());
                sb.AppendLine(titleString);
                var effectString = _localizationManager.LocaleResolver.GetString(_data.GetEffectKey());
                sb.AppendLine(effectString);
                tipString = sb.ToString();
            }
            else {
                tipString = _localizationManager.LocaleResolver.GetString("Facility/Title/Disable");
            }
            _tipText.text = tipString;
        }

        public void OnDeselect(BaseEventData eventData) {
            _tooltip.SetActive(false);
        }

        public void OnPointerEnter(PointerEventData eventData) {
            _tooltip.SetActive(true);
        }

        public void OnPointerExit(PointerEventData eventData) {
            _tooltip.SetActive(false);
        }

        public void OnSelect(BaseEventData eventData) {
            _tooltip.SetActive(true);
        }
    }
}
