/*
 * Shows one legend save slot, identified by an integer, and reports clicks and highlighting
 * through scriptable integer events. Setup runs in Awake and asks the save system for that slot's
 * legend data. It then switches between the filled and empty visuals and disables the button when
 * nothing is saved. Hover and selection raise the slot number, while leaving or deselecting raises
 * 0.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mortal.Core
{
    using OBB.Framework;
    using OBB.Framework.ScriptableEvent;
    
    public class LoadLegendSlotPanel : MonoBehaviour, IPointerEnterHandler, ISelectHandler, IPointerExitHandler, IDeselectHandler
    {
        [SerializeField]
        private int _slot = 1;
        [SerializeField]
        private GameObject _normal, _hover, _empty;
        [SerializeField]
        private MenuToggleButton _menuToggleButton;
        [SerializeField]
        private Text[] _slotText;
        [SerializeField]
        private Button _button;
        [SerializeField]
        private IntegerGameEvent _clickEvent, _hoverEvent;

        /// <summary>
        /// Null when the slot has no legend save; HasSaveData and OnPanelClick both test this.
        /// </summary>
        private LegendSave _currentData;
        public bool HasSaveData => _currentData != null;

        private void Awake()
        {
            Setup();
        }

        public void Setup()
        {
            LegendSave data = SaveSystem.Instance.GetLegendSaveData(_slot);
            _currentData = data;
            foreach (var item in _slotText)
            {
                // Every label shows the bare slot number, for example 3 for slot 3.
                item.text = _slot.ToString();
            }

            if (HasSaveData)
            {
                _normal.SetActive(true);
                _empty.SetActive(false);
                _menuToggleButton.SetActive(true);
                _button.interactable = true;
            }
            else
            {
                _normal.SetActive(false);
                _empty.SetActive(true);
                _menuToggleButton.SetActive(false);
                _button.interactable = false;
            }
        }
        
        public void SelectButton()
        {
            _button.Select();
        }
        
        public void OnPanelClick()
        {
            // Raises nothing for an empty slot, even when this is called directly while the button
            // is non-interactable.
            if (_currentData != null)
            {
                _clickEvent.Raise(_slot);
            }
        }
        
        public void OnPointerEnter(PointerEventData eventData)
        {
            _hoverEvent.Raise(_slot);
        }
        
        public void OnSelect(BaseEventData eventData)
        {
            _hoverEvent.Raise(_slot);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Listeners receive 0 instead of the slot number when the pointer leaves or focus
            // moves away; the pointer and selection paths send the same values.
            _hoverEvent.Raise(0);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            _hoverEvent.Raise(0);
        }
    }
}
