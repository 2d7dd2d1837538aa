/*
 * Debug row that shows one flag's name and state, with a dev-note tooltip while the pointer hovers
 * over it. AddValue changes State directly and refreshes the value text.
 */
namespace Mortal.Core
{
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.EventSystems;

    public class TestFlagStatPanel : MonoBehaviour, IPointerEnterHandler, 
         IPointerExitHandler
    {
        [SerializeField]
        private FlagData _stat;
        [SerializeField]
        private Text _nameText;
        [SerializeField]
        private Text _valueText;
        [SerializeField]
        private GameObject _tip;
        [SerializeField]
        private Text _textTip;

        public void Awake()
        {
            // The label is the asset's object name, not a localized string.
            this._nameText.text = this._stat.name;
            this._textTip.text = this._stat.DevNote;
        }

        public void Start()
        {
            this.UpdateValue();
            // The tooltip starts hidden, whatever its state in the scene.
            this._tip.SetActive(false);
        }

        public void AddValue(int value)
        {
            // This changes the flag asset itself; a negative value decrements it. The text is
            // refreshed by hand because nothing notifies this panel.
            this._stat.State += value;
            this.UpdateValue();
        }

        public void UpdateValue()
        {
            this._valueText.text = this._stat.State.ToString();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            this._tip.SetActive(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            this._tip.SetActive(false);
        }
    }
}
