/*
 * Drives one combat action button. Pointer input, event-system selection and an optional hotkey
 * all feed one select, deselect or submit flow. That flow slides the panel up on focus and back on
 * exit, plays hover and press sounds, and raises enter, exit and click events for the owning
 * panel. All three paths run only while the button is active, and Active also toggles the Button's
 * interactable flag and a disable overlay. The text setters fill the name, cost, info and tip
 * labels. The tip panel shows while the info button is hovered and hides on exit, deselect or
 * submit.
 */
namespace Mortal.Combat
{
    using System;
    using DG.Tweening;
    using Mortal.Core;
    using NaughtyAttributes;
    using OBB.Framework.Extensions;
    using TMPro;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class CombatActionButton : MonoBehaviour,
        IPointerEnterHandler,
        IPointerExitHandler,
        IPointerClickHandler,
        ISelectHandler,
        IDeselectHandler,
        ISubmitHandler
    {
        /// <summary>
        /// The hotkey is a key name passed to Input.GetKeyUp; an empty string turns the hotkey off.
        /// </summary>
        [Header("設定")]
        [SerializeField, Label("熱鍵")]
        private string _hotKey = "";
        /// <summary>
        /// SetName picks one of these name font sizes from the character count: size 1 for up to
        /// two characters, size 2 for three or four, size 3 for five or more.
        /// </summary>
        [SerializeField, Label("字體尺寸1")]
        private int _fontSize_1 = 55;
        [SerializeField, Label("字體尺寸2")]
        private int _fontSize_2 = 40;
        [SerializeField, Label("字體尺寸3")]
        private int _fontSize_3 = 27;

        [Header("物件")]
        [SerializeField]
        private Text _nameText;
        [SerializeField]
        private Text _costText;
        [SerializeField]
        private Text _infoText;
        [SerializeField]
        private MovePanel _movePanel;
        [SerializeField]
        private GameObject _disable;
        [SerializeField]
        private CommonPanel _tipPanel;
        [SerializeField]
        private Text _tipText;
        [SerializeField]
        private MenuToggleButton _infoButton;

        [Header("動畫")]
        [SerializeField, Label("Focus Y 位移量")]
        private float _focusOffsetY = 100f;
        [SerializeField, Label("Focus 位移時間")]
        private float _focusDuration = 0.5f;
        [SerializeField, Label("動畫曲線")]
        private Ease _moveEase = Ease.Linear;

        [Header("聲音")]
        [SerializeField]
        private SoundData _hoverSoundData;
        [SerializeField]
        private SoundData _pressSoundData;

        /// <summary>
        /// Each event starts with an empty handler, so raising it needs no null check even when
        /// nothing has subscribed.
        /// </summary>
        public event Action OnButtonEnter = () => { };
        public event Action OnButtonExit = () => { };
        public event Action OnButtonClick = () => { };

        private Button _button;
        /// <summary>
        /// Decides whether the hotkey's next release submits rather than selects. Selecting sets
        /// it; exiting or submitting clears it.
        /// </summary>
        private bool _isSelected;
        private bool _active = true;
        public bool IsActive => this._active;

        /// <summary>
        /// Requires a Button on the same GameObject. The info button's hover hooks drive the tip
        /// panel.
        /// </summary>
        private void Awake()
        {
            this._button = this.GetComponent<Button>();
            this._infoButton.PointerEnterEvent += this.InfoButtonEnter;
            this._infoButton.PointerExitEvent += this.InfoButtonExit;
            this.Active(true);
        }

        private void Update()
        {
            // GetKeyUp fires on release, so one press-release selects and a second one submits.
            // SubmitPanel clears the flag, so a third press starts over.
            if (!string.IsNullOrEmpty(this._hotKey) && Input.GetKeyUp(this._hotKey))
            {
                if (!this._isSelected)
                    this.SelectPanel();
                else
                    this.SubmitPanel();
            }
        }

        private void InfoButtonExit(UnityEngine.EventSystems.PointerEventData eventData)
        {
            this.HideTip();
        }

        private void InfoButtonEnter(UnityEngine.EventSystems.PointerEventData eventData)
        {
            this.ShowTip();
        }

        /// <summary>
        /// Example: a two-character name gets _fontSize_1 (55 by default), a four-character name
        /// gets _fontSize_2 (40), and a six-character name gets _fontSize_3 (27). text must not be
        /// null because its Length is read first.
        /// </summary>
        public void SetName(string text)
        {
            var count = text.Length;
            this._nameText.text = text;
            if (count <= 2)
                this._nameText.fontSize = this._fontSize_1;
            else if (count > 2 && count <= 4)
                this._nameText.fontSize = this._fontSize_2;
            else
                this._nameText.fontSize = this._fontSize_3;
        }

        public string GetName()
        {
            return this._nameText.text;
        }

        /// <summary>
        /// While inactive, the button ignores every select, deselect and submit path, including the
        /// hotkey, because each of those methods checks _active.
        /// </summary>
        public void Active(bool active)
        {
            this._active = active;
            if (active)
            {
                this._disable.SetActive(false);
                this._button.interactable = true;
                return;
            }
            this._disable.SetActive(true);
            this._button.interactable = false;
        }

        /// <summary>
        /// A positive cost means the action restores and uses the restoreMp text; zero or negative
        /// uses costMp. The localized string is a format string filled with the absolute value, so
        /// -30 and 30 both display 30.
        /// </summary>
        public void SetCost(int cost)
        {
            string key = "";
            if (cost > 0)
                key = "CombatInfo/restoreMp";
            else
                key = "CombatInfo/costMp";
            var localeText = LocalizationManager.Instance.LocaleResolver.GetString(key);
            var desc = string.Format(localeText, Mathf.Abs(cost));
            this._costText.text = desc;
        }

        public void SetTipText(string text)
        {
            this._tipText.text = text;
        }

        public void ShowTip()
        {
            this._tipPanel.Show(true);
        }

        public void HideTip()
        {
            this._tipPanel.Show(false);
        }

        public void SetInfoText(string text)
        {
            this._infoText.text = text;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            this.SelectPanel();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            this.UnSelectPanel();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
                this.SubmitPanel();
        }

        public void OnSelect(BaseEventData eventData)
        {
            this.SelectPanel();
        }

        public void OnDeselect(BaseEventData eventData)
        {
            this.UnSelectPanel();
        }

        public void OnSubmit(BaseEventData eventData)
        {
            this.SubmitPanel();
        }

        public void ResetToOrigin()
        {
            this._movePanel.ResetToOrigin();
        }

        /// <summary>
        /// Submission clears _isSelected and hides the tip before raising OnButtonClick, so
        /// handlers see the button already reset.
        /// </summary>
        private void SubmitPanel()
        {
            if (this._active)
            {
                this.HideTip();
                this._isSelected = false;
                SoundManager.Instance.PlaySound(this._pressSoundData.Key);
                this.OnButtonClick();
            }
        }

        private void UnSelectPanel()
        {
            if (this._active)
            {
                this.HideTip();
                this._isSelected = false;
                this.MovePanelOrigin();
                this.OnButtonExit();
            }
        }

        /// <summary>
        /// Calling _button.Select last moves event-system selection onto this button, so keyboard
        /// or gamepad navigation continues from the hovered button.
        /// </summary>
        private void SelectPanel()
        {
            if (this._active)
            {
                this._isSelected = true;
                this.FocusPanel();
                SoundManager.Instance.PlaySound(this._hoverSoundData.Key);
                this.OnButtonEnter();
                this._button.Select();
            }
        }

        private void FocusPanel()
        {
            // The target comes from the stored origin, not the current position, so repeated focus
            // never stacks. With origin y 20 and offset 100, it always aims at y 120.
            var anchorPosition = this._movePanel.OriginAnchoredPosition;
            anchorPosition.y += this._focusOffsetY;
            this.StartCoroutine(this._movePanel.LocalMoveTo(anchorPosition, this._focusDuration, this._moveEase));
        }

        private void MovePanelOrigin()
        {
            this.StartCoroutine(this._movePanel.MoveToOrigin(this._focusDuration, this._moveEase, false));
        }
    }
}
