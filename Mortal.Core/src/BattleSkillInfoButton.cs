/*
 * Battle skill icon button that switches between normal, selected and hover visuals. Pointer enter
 * and navigation select both show the hover frame, hide the two status frames and raise a hover
 * event with the skill data. Pointer exit and deselect clear the hover frame and restore the
 * status frame chosen by the used flag. Click and submit raise an event carrying the button
 * itself.
 */
namespace Mortal.Core
{
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.EventSystems;

    public class BattleSkillInfoButton : MonoBehaviour, IPointerEnterHandler, 
        IPointerExitHandler, IPointerClickHandler, ISelectHandler, 
        IDeselectHandler, ISubmitHandler
    {
        public BattleSkillData Data => this._data;

        public string Key => this._data.Key;

        [SerializeField]
        private GameObject _normal;

        [SerializeField]
        private GameObject _selected;

        [SerializeField]
        private GameObject _hover;

        [SerializeField]
        private Image[] _icons;

        [SerializeField]
        private BattleSkillData _data;

        [SerializeField]
        private BattleSkillInfoButtonEvent _dataEvent;

        [SerializeField]
        private BattleSkillDataEvent _hoverEvent;

        private Button _button;
        /// <summary>
        /// Chooses the selected frame over the normal one in UpdateStatus.
        /// </summary>
        private bool _used;

        private void Awake()
        {
            this._button = this.GetComponent<Button>();
        }

        /// <summary>
        /// Only stores the flag; the visuals change on the next UpdateStatus.
        /// </summary>
        public void SetUsed(bool used)
        {
            this._used = used;
        }

        /// <summary>
        /// Every icon image gets the same sprite. Hover is cleared, but the status frames stay as
        /// they are until UpdateStatus is called.
        /// </summary>
        public void Setup(BattleSkillData data, bool used)
        {
            this._data = data;
            this._used = used;

            foreach (Image icon in this._icons)
            {
                icon.sprite = data.Icon;
            }

            this.ToggleHover(false);
        }

        public void UpdateStatus()
        {
            if (this._used)
            {
                this._normal.SetActive(false);
                this._selected.SetActive(true);
            }
            else
            {
                this._normal.SetActive(true);
                this._selected.SetActive(false);
            }
        }

        /// <summary>
        /// While hovered, only the hover frame is visible.
        /// </summary>
        private void HideStatus()
        {
            this._normal.SetActive(false);
            this._selected.SetActive(false);
        }

        private void ToggleHover(bool show)
        {
            this._hover.SetActive(show);        
        }

        /// <summary>
        /// Mirrors OnPointerExit, so keyboard or gamepad navigation looks the same as the mouse.
        /// </summary>
        public void OnDeselect(BaseEventData eventData)
        {
            this.ToggleHover(false);
            this.UpdateStatus();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            this._dataEvent.Raise(this);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            this.ToggleHover(true);
            this.HideStatus();
            this._hoverEvent.Raise(this._data);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            this.ToggleHover(false);
            this.UpdateStatus();
        }

        /// <summary>
        /// Mirrors OnPointerEnter for navigation input.
        /// </summary>
        public void OnSelect(BaseEventData eventData)
        {
            this.ToggleHover(true);
            this.HideStatus();
            this._hoverEvent.Raise(this._data);
        }

        public void OnSubmit(BaseEventData eventData)
        {
            this._dataEvent.Raise(this);
        }
    }
}
