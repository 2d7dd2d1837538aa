/*
 * Debug row for a GameStat showing its localized name, final value and signed addition. It
 * subscribes to the stat's change event, so any change, from this panel or elsewhere, refreshes
 * the text.
 */
namespace Mortal.Core
{
    using UnityEngine;
    using UnityEngine.UI;

    public class TestGameStatPanel : MonoBehaviour
    {
        [SerializeField]
        private GameStat _stat;
        [SerializeField]
        private Text _nameText;
        [SerializeField]
        private Text _valueText;
        [SerializeField]
        private Text _addText;

        private void Awake()
        {
            this._stat.OnValueChanged += StatValueChanged;
            
            this._nameText.text = LocalizationManager.Instance.LocaleResolver.GetString(this._stat.GetLocaleKey());
        }

        private void Start()
        {
            this.UpdateValue();
        }

        private void OnDestroy()
        {
            // Unsubscribing keeps the stat from calling into a destroyed panel.
            this._stat.OnValueChanged -= StatValueChanged;
        }

        private void StatValueChanged(int current, int newValue, int min, int max)
        {
            UpdateValue();
        }


        public void AddValue(int value)
        {
            // The text update comes through the change event rather than a direct call.
            this._stat.AddValue(value, true);
        }

        public void UpdateValue()
        {
            this._valueText.text = this._stat.FinalValue.ToString();
            // The first section of "+0;-0" covers positive and zero, the second negative. So 3
            // shows "(+3)", -2 shows "(-2)" and 0 shows "(+0)".
            this._addText.text = "(" + this._stat.AdditionValue.ToString("+0;-0") + ")";
        }
    }
}
