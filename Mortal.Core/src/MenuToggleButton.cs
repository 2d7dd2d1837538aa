/*
 * Drives a menu button's look and sounds by showing exactly one of its normal, enabled, hover or
 * disabled child objects in response to pointer, selection and submit events. The _active flag
 * gates almost every handler, and _currentStatus, set by Toggle, freezes the pointer hover visuals
 * while the button is toggled on. SetActive only stores the flag, so callers follow it with Init
 * to refresh the visuals. Hovering with the mouse also selects the underlying Button, so mouse and
 * keyboard or gamepad focus stay on the same control.
 */
using System;
using LegendOfMortalAccessibilityMod;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class MenuToggleButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, ISelectHandler,
        IDeselectHandler, ISubmitHandler
    {
        /// <summary>
        /// Each event starts with an empty handler, so Invoke can be called without a null check
        /// even when nobody has subscribed.
        /// </summary>
        public event Action<PointerEventData> PointerEnterEvent = a => { };
        public event Action<PointerEventData> PointerExitEvent = a => { };
        public event Action<PointerEventData> PointerClickEvent = a => { };

        /// <summary>
        /// When false, Toggle, click, hover, select, deselect and submit all return early and leave
        /// the visuals unchanged.
        /// </summary>
        [SerializeField] private bool _active = true;
        [SerializeField] private GameObject _normal;
        [SerializeField] private GameObject _enable;
        [SerializeField] private GameObject _hover;
        [SerializeField] private GameObject _disable;
        [SerializeField] private SoundData _hoverSoundData;
        [SerializeField] private SoundData _pressSoundData;

        private Button _button;

        /// <summary>
        /// True while the button is toggled on; pointer enter and exit then skip their visual
        /// changes so the enabled look is not overwritten by hover.
        /// </summary>
        private bool _currentStatus;

        public bool Active => _active;

        private void Awake()
        {
            _button = GetComponent<Button>();

            Init();
        }

        /// <summary>
        /// Hides the enabled and hover objects and then picks normal or disabled from _active.
        /// Awake calls it, and so does code that has just called SetActive.
        /// </summary>
        public void Init()
        {
            _enable.SetActive(false);
            if (_hover != null)
            {
                _hover.SetActive(false);
            }

            // With no disabled object assigned, the normal look is shown even when the button is
            // inactive.
            if (_disable == null)
            {
                _normal.SetActive(true);

                return;
            }

            _normal.SetActive(_active);
            SetGameObjectActive(_disable, !_active);
        }

        /// <summary>
        /// Inactive buttons ignore toggling. Otherwise the enabled object is shown when status is
        /// true and the normal object when it is false, and hover and disabled are both hidden.
        /// </summary>
        public void Toggle(bool status)
        {
            if (!_active)
            {
                return;
            }

            _currentStatus = status;

            if (_hover)
            {
                _hover.SetActive(false);
            }
            _normal.SetActive(!status);
            _enable.SetActive(status);
            SetGameObjectActive(_disable, false);
        }

        /// <summary>
        /// Only stores the flag; the shown objects do not change until Init or an event handler
        /// runs.
        /// </summary>
        public void SetActive(bool active)
        {
            _active = active;
        }

        /// <summary>
        /// Plays the press sound and raises PointerClickEvent. The Button's own onClick is not
        /// involved here.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (!_active)
            {
                return;
            }

            PlayPressSound();
            PointerClickEvent.Invoke(eventData);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // A toggled-on or inactive button keeps its current look when the pointer enters.
            if (_currentStatus || !_active)
            {
                return;
            }

            if (_hoverSoundData != null)
            {
                SoundManager.Instance.PlaySound(_hoverSoundData.Key);
            }
            _normal.SetActive(false);
            _enable.SetActive(false);
            if (_hover)
            {
                _hover.SetActive(true);
            }
            SetGameObjectActive(_disable, false);

            PointerEnterEvent.Invoke(eventData);
            // Selecting the Button moves EventSystem focus to this control, which also runs
            // OnSelect below.
            if(_button != null)
            {
                _button.Select();
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (_currentStatus || !_active)
            {
                return;
            }

            _normal.SetActive(true);
            _enable.SetActive(false);
            if (_hover)
            {
                _hover.SetActive(false);
            }
            SetGameObjectActive(_disable, false);

            PointerExitEvent.Invoke(eventData);
        }

        public void PlayPressSound()
        {
            if (_pressSoundData != null)
            {
                SoundManager.Instance.PlaySound(_pressSoundData.Key);
            }
        }

        private void SetGameObjectActive(GameObject obj, bool active)
        {
            if (obj == null)
                return;

            obj.SetActive(active);
        }

        #region PC Controll

        public void OnSelect(BaseEventData eventData)
        {
            if (!_active)
                return;

            // mouse
            if (eventData.currentInputModule is { } currentInputModule)
            {
                // The hover sound is skipped while the left mouse button is held, so a selection
                // that comes from a press is silent. If there is no current input module, no sound
                // plays.
                if (!currentInputModule.input.GetMouseButton(0))
                {
                    if (_hoverSoundData != null)
                    {
                        SoundManager.Instance.PlaySound(_hoverSoundData.Key);
                    }
                }
            }

            _normal.SetActive(false);
            _enable.SetActive(false);
            if (_hover)
            {
                _hover.SetActive(true);
            }

            SetGameObjectActive(_disable, false);

            // Unlike the pointer handlers, selection ignores _currentStatus and always switches to
            // the hover look when active, then reports this button to AccessibilityRuntime.
            AccessibilityRuntime.NotifySelection(this);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            if (!_active)
            {
                return;
            }

            _normal.SetActive(true);
            _enable.SetActive(false);
            if (_hover)
            {
                _hover.SetActive(false);
            }
            SetGameObjectActive(_disable, false);
        }

        /// <summary>
        /// Submit only plays the press sound; it does not raise PointerClickEvent.
        /// </summary>
        public void OnSubmit(BaseEventData eventData)
        {
            if (!_active)
            {
                return;
            }

            PlayPressSound();
        }

        #endregion
    }
}
