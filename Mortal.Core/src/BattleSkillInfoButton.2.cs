/*
 * Drives a skill button's visuals. Pointer hover and keyboard or gamepad selection both show the
 * hover object, hide the normal and selected objects, and raise _hoverEvent with the skill data.
 * Leaving or deselecting hides the hover object and restores the state objects from _used.
 * Clicking or submitting raises _dataEvent with the button itself, so a listener can read Data or
 * Key. Setup assigns the data and used flag and puts the skill icon into every image in _icons.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class BattleSkillInfoButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, ISelectHandler, IDeselectHandler, ISubmitHandler
    {
        [SerializeField] private GameObject _normal;
        [SerializeField] private GameObject _selected;
        [SerializeField] private GameObject _hover;
        [SerializeField] private Image[]  _icons;
        [SerializeField] private BattleSkillData _data;
        [SerializeField] private BattleSkillInfoButtonEvent _dataEvent;
        [SerializeField] private BattleSkillDataEvent _hoverEvent;
        
        private Button _button;
        /// <summary>
        /// _used decides which of _normal or _selected UpdateStatus shows; SetUsed only stores it,
        /// so nothing on screen changes until UpdateStatus runs.
        /// </summary>
        private bool _used;

        public BattleSkillData Data => _data;
        public string Key => _data.Key;

        private void Awake() {
            _button = GetComponent<Button>();
        }

        public void SetUsed(bool used) {
            _used = used;
        }

        public void Setup(BattleSkillData data, bool used) {

            _data = data;
            _used = used;

            foreach (Image icon in _icons) {
                icon.sprite = data.Icon;
            }
            
            // Setup hides hover but leaves the state objects as they were, so UpdateStatus must
            // run afterwards for the new used flag to appear.
            ToggleHover(false);
        }

        public void UpdateStatus() {
            _normal.SetActive(!_used);
            _selected.SetActive(_used);
        }

        private void HideStatus() {
            _normal.SetActive(false);
            _selected.SetActive(false);
        }

        private void ToggleHover(bool show) {
            _hover.SetActive(show);
        }

        public void OnDeselect(BaseEventData eventData) {
            ToggleHover(false);
            UpdateStatus();
        }

        public void OnPointerClick(PointerEventData eventData) {
            _dataEvent.Raise(this);
        }

        public void OnPointerEnter(PointerEventData eventData) {
            ToggleHover(true);
            HideStatus();
            _hoverEvent.Raise(_data);
        }

        public void OnPointerExit(PointerEventData eventData) {
            ToggleHover(false);
            UpdateStatus();
        }

        public void OnSelect(BaseEventData eventData) {
            ToggleHover(true);
            HideStatus();
            _hoverEvent.Raise(_data);
        }

        public void OnSubmit(BaseEventData eventData) {
            _dataEvent.Raise(this);
        }
    }
}
