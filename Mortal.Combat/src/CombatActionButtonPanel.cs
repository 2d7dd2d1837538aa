/*
 * Coordinates the five combat action buttons with the player's action controller and the combat
 * manager. UpdateButtonState asks the controller which actions are usable and what they cost,
 * pushes that into each button, then rebuilds left and right navigation links across _navActions
 * from the resulting interactable flags. Hovering a button swaps the stamina bar for a cost
 * preview; leaving a button restores the bar, and clicking restores it and sends the action type
 * to CombatManager. Show and Hide toggle the CanvasGroup, while OnPanelOpen and OnPanelClose
 * suspend and restore input while another panel covers this one.
 */
namespace Mortal.Combat
{
    using System;
    using System.Collections;
    using Mortal.Core;
    using NaughtyAttributes;
    using OBB.Framework.Extensions;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.InputSystem;
    using UnityEngine.UI;

    public class CombatActionButtonPanel : MonoBehaviour
    {
        [SerializeField, Label("嘴攻")]
        private CombatActionButton _talkingButton;
        [SerializeField, Label("捅人")]
        private CombatActionButton _attackButton;
        [SerializeField, Label("暗器")]
        private CombatActionButton _weaponButton;
        [SerializeField, Label("備揍")]
        private CombatActionButton _blockButton;
        [SerializeField, Label("絕招")]
        private CombatActionButton _ultimateButton;
        /// <summary>
        /// The order of this array defines the navigation ring that UpdateButtonState builds; it is
        /// kept separately from the five button fields.
        /// </summary>
        [SerializeField, Label("導航順序")]
        private Button[] _navActions;

        [Header("UI 參考")]
        [SerializeField, Label("玩家 MP 狀態")]
        private GameObject _mpBar;
        [SerializeField, Label("玩家 MP 預覽狀態")]
        private CombatStatPreviewBar _previewMpBar;

        [Header("Control")]
        [SerializeField]
        private CombatActionController _playerAction;
        [SerializeField]
        private InputActionAsset _inputActionAsset;

        private EventSystem _eventSystem;
        private CanvasGroup _canvasGroup;
        private InputAction _navigateAction;
        /// <summary>
        /// Gates the auto-select in NavigateActionChanged. OnPanelOpen clears it and OnPanelClose
        /// sets it again.
        /// </summary>
        private bool _activeNav = true;

        /// <summary>
        /// The MP preview bar is fed the player's stamina values from the controller's stat.
        /// </summary>
        private int CurrentPlayerStamina => this._playerAction.Stat.CurrentStamina;
        private int MaxPlayerStamina => this._playerAction.Stat.Data.MaxStamina;

        private void Awake()
        {
            this._eventSystem = EventSystem.current;
            this._canvasGroup = this.GetComponent<CanvasGroup>();
            //Init button event
            this._talkingButton.OnButtonClick += this.TalkingButtonClick;
            this._talkingButton.OnButtonEnter += this.TalkingButtonEnter;
            // Every button's exit goes to the shared ActionButtonExit, since leaving any button
            // only needs the normal bar back.
            this._talkingButton.OnButtonExit += this.ActionButtonExit;
            this._attackButton.OnButtonClick += this.AttackButtonClick;
            this._attackButton.OnButtonEnter += this.AttackButtonEnter;
            this._attackButton.OnButtonExit += this.ActionButtonExit;
            this._weaponButton.OnButtonClick += this.WeaponButtonClick;
            this._weaponButton.OnButtonEnter += this.WeaponButtonEnter;
            this._weaponButton.OnButtonExit += this.ActionButtonExit;
            this._blockButton.OnButtonClick += this.BlockButtonClick;
            this._blockButton.OnButtonEnter += this.BlockButtonEnter;
            this._blockButton.OnButtonExit += this.ActionButtonExit;
            this._ultimateButton.OnButtonClick += this.UltimateButtonClick;
            this._ultimateButton.OnButtonEnter += this.UltimateButtonEnter;
            this._ultimateButton.OnButtonExit += this.ActionButtonExit;
            // The Navigate action is looked up here in Awake, which runs before OnEnable
            // subscribes to it.
            this._navigateAction = this._inputActionAsset.FindAction("UI/Navigate");
            // The panel starts with the normal bar showing and the preview bar hidden.
            this.ShowMpBar();
        }

        private void OnEnable()
        {
            // Subscribing here and unsubscribing in OnDisable keeps the callback from firing while
            // the panel is disabled. Tips are re-read from localization every time the panel is
            // enabled.
            this._navigateAction.performed += this.NavigateActionChanged;
            this.UpdateAllActionButtonTip();
        }

        private void OnDisable()
        {
            this._navigateAction.performed -= this.NavigateActionChanged;
        }

        private void NavigateActionChanged(InputAction.CallbackContext obj)
        {
            // 如果當前無焦點選取且允許導航
            if (this._eventSystem.currentSelectedGameObject == null && this._activeNav)
            {
                this.SetDefaultActiveButton();
            }
        }

        /// <summary>
        /// Does nothing when no button is active, which leaves the selection empty.
        /// </summary>
        private void SetDefaultActiveButton()
        {
            var target = this.GetFirstActiveButton();
            if (target != null)
            {
                this._eventSystem.SetSelectedGameObject(target);
            }
        }

        private void UpdateAllActionButtonTip()
        {
            this.UpdateActionButtonTip(CombatActionType.嘴砲, this._talkingButton);
            this.UpdateActionButtonTip(CombatActionType.捅人, this._attackButton);
            this.UpdateActionButtonTip(CombatActionType.暗器, this._weaponButton);
            this.UpdateActionButtonTip(CombatActionType.備揍, this._blockButton);
            // The ultimate tip always uses the 絕招1 key, whatever the current ultimate level.
            this.UpdateActionButtonTip(CombatActionType.絕招1, this._ultimateButton);
        }

        private void UpdateActionButtonTip(CombatActionType type, CombatActionButton button)
        {
            var text = this.GetActionTip(type);
            button.SetTipText(text);
        }

        /// <summary>
        /// Checks in the order talking, attack, block, weapon, ultimate; the first active button
        /// wins, and null means none is active.
        /// </summary>
        private GameObject GetFirstActiveButton()
        {
            if (this._talkingButton.IsActive)
                return this._talkingButton.gameObject;
            if (this._attackButton.IsActive)
                return this._attackButton.gameObject;
            if (this._blockButton.IsActive)
                return this._blockButton.gameObject;
            if (this._weaponButton.IsActive)
                return this._weaponButton.gameObject;
            if (this._ultimateButton.IsActive)
                return this._ultimateButton.gameObject;
            return null;
        }

        private void BlockButtonEnter()
        {
            this.ShowPreviewMpBar(CombatActionType.備揍);
        }

        private void TalkingButtonEnter()
        {
            this.ShowPreviewMpBar(CombatActionType.嘴砲);
        }

        private void UltimateButtonEnter()
        {
            // The ultimate preview uses the controller's current ultimate level, so its cost
            // matches what UpdateUltimateButton displayed.
            var type = this._playerAction.GetCurrentUltimateLevel();
            this.ShowPreviewMpBar(type);
        }

        private void WeaponButtonEnter()
        {
            this.ShowPreviewMpBar(CombatActionType.暗器);
        }

        private void AttackButtonEnter()
        {
            this.ShowPreviewMpBar(CombatActionType.捅人);
        }

        private string GetActionTip(CombatActionType type)
        {
            // The key is CombatInfo/ followed by the type's value from GetStringValue.
            var key = $"CombatInfo/{type.GetStringValue()}";
            var tip = LocalizationManager.Instance.LocaleResolver.GetString(key);
            return tip;
        }

        private void ActionButtonExit()
        {
            this.ShowMpBar();
        }

        private void ShowMpBar()
        {
            this._mpBar.SetActive(true);
            this._previewMpBar.gameObject.SetActive(false);
        }

        /// <summary>
        /// Only negative costs, which spend stamina, swap in the preview bar; zero or restoring
        /// costs leave the current bar as it is. Example: a cost of -20 hides _mpBar and hands
        /// current stamina, max stamina and -20 to the preview bar.
        /// </summary>
        private void ShowPreviewMpBar(CombatActionType action)
        {
            var cost = this._playerAction.GetActionCost(action);
            if (cost < 0)
            {
                this._mpBar.SetActive(false);
                this._previewMpBar.gameObject.SetActive(true);
                this._previewMpBar.Setup(this.CurrentPlayerStamina, this.MaxPlayerStamina, cost);
            }
        }

        /// <summary>
        /// All three 絕招 levels map to the single ultimate button; any type not listed is ignored.
        /// </summary>
        public void SetActionButtonName(CombatActionType actionType, string name)
        {
            switch (actionType)
            {
                case CombatActionType.嘴砲:
                    this._talkingButton.SetName(name);
                    break;
                case CombatActionType.捅人:
                    this._attackButton.SetName(name);
                    break;
                case CombatActionType.暗器:
                    this._weaponButton.SetName(name);
                    break;
                case CombatActionType.備揍:
                    this._blockButton.SetName(name);
                    break;
                case CombatActionType.絕招1:
                case CombatActionType.絕招2:
                case CombatActionType.絕招3:
                    this._ultimateButton.SetName(name);
                    break;
            }
        }

        /// <summary>
        /// Restores the localized default name on the button for the given type, using the same
        /// type-to-button mapping as SetActionButtonName.
        /// </summary>
        public void ResetActionButtonName(CombatActionType actionType)
        {
            var locale = LocalizationManager.Instance;
            switch (actionType)
            {
                case CombatActionType.嘴砲:
                    this._talkingButton.SetName(locale.LocaleResolver.GetString("CombatAction/curse"));
                    break;
                case CombatActionType.捅人:
                    this._attackButton.SetName(locale.LocaleResolver.GetString("CombatAction/attack"));
                    break;
                case CombatActionType.暗器:
                    this._weaponButton.SetName(locale.LocaleResolver.GetString("CombatAction/weapon"));
                    break;
                case CombatActionType.備揍:
                    this._blockButton.SetName(locale.LocaleResolver.GetString("CombatAction/block"));
                    break;
                case CombatActionType.絕招1:
                case CombatActionType.絕招2:
                case CombatActionType.絕招3:
                    this._ultimateButton.SetName(locale.LocaleResolver.GetString("CombatAction/ultimate"));
                    break;
            }
        }

        /// <summary>
        /// Returns the text currently on the mapped button, or an empty string for a type with no
        /// button.
        /// </summary>
        public string GetActionName(CombatActionType actionType)
        {
            var name = "";
            switch (actionType)
            {
                case CombatActionType.嘴砲:
                    name = this._talkingButton.GetName();
                    break;
                case CombatActionType.捅人:
                    name = this._attackButton.GetName();
                    break;
                case CombatActionType.暗器:
                    name = this._weaponButton.GetName();
                    break;
                case CombatActionType.備揍:
                    name = this._blockButton.GetName();
                    break;
                case CombatActionType.絕招1:
                case CombatActionType.絕招2:
                case CombatActionType.絕招3:
                    name = this._ultimateButton.GetName();
                    break;
            }
            return name;
        }

        public void UpdateButtonState()
        {
            this.UpdateTalkButton();
            this.UpdateAttackButton();
            this.UpdateWeaponButton();
            this.UpdateBlockButton();
            this.UpdateUltimateButton();
            // The buttons are updated first because Active sets each Button's interactable flag,
            // which this loop reads. Running the loop first would link navigation to the previous
            // states.
            for (int index = 0; index < this._navActions.Length; index++)
            {
                var item = this._navActions[index];
                var naviation = item.navigation;
                // The previous interactable button becomes selectOnLeft and the next one becomes
                // selectOnRight, both wrapping around. Example: with [A, B, C, D] and B not
                // interactable, A links left to D and right to C.
                naviation.selectOnLeft = this.GetUpNavButton(index);
                naviation.selectOnRight = this.GetDownNavButton(index);
                item.navigation = naviation;
            }
        }

        /// <summary>
        /// Each button update follows the same steps: snap the panel back to its origin, set active
        /// from the controller, then show cost and info text. The snap matters because an inactive
        /// button ignores the deselect that would otherwise move it back.
        /// </summary>
        private void UpdateTalkButton()
        {
            this._talkingButton.ResetToOrigin();
            var active = this._playerAction.CanUseTalkAction();
            this._talkingButton.Active(active);
            var cost = this._playerAction.GetActionCost(CombatActionType.嘴砲);
            this._talkingButton.SetCost(cost);
            this._talkingButton.SetInfoText("");
        }

        private void UpdateAttackButton()
        {
            this._attackButton.ResetToOrigin();
            var active = this._playerAction.CanUseAttackAction();
            this._attackButton.Active(active);
            var cost = this._playerAction.GetActionCost(CombatActionType.捅人);
            this._attackButton.SetCost(cost);
            this._attackButton.SetInfoText("");
        }

        private void UpdateWeaponButton()
        {
            this._weaponButton.ResetToOrigin();
            var active = this._playerAction.CanUseWeaponAction();
            this._weaponButton.Active(active);
            var cost = this._playerAction.GetActionCost(CombatActionType.暗器);
            this._weaponButton.SetCost(cost);
            var hitRate = this._playerAction.GetWeaponHitRate();
            var locale = LocalizationManager.Instance.LocaleResolver;
            // Only the weapon button shows info text: the localized hit-rate format string filled
            // with the controller's hit rate.
            var desc = string.Format(locale.GetString("CombatInfo/actionHitRate"), hitRate);
            this._weaponButton.SetInfoText(desc);
        }

        private void UpdateBlockButton()
        {
            this._blockButton.ResetToOrigin();
            var active = this._playerAction.CanUseBlockAction();
            this._blockButton.Active(active);
            var cost = this._playerAction.GetActionCost(CombatActionType.備揍);
            this._blockButton.SetCost(cost);
            this._blockButton.SetInfoText("");
        }

        private void UpdateUltimateButton()
        {
            this._ultimateButton.ResetToOrigin();
            var active = this._playerAction.CanUseUltimateAction();
            this._ultimateButton.Active(active);
            // The cost is read for the current ultimate level rather than a fixed type.
            var type = this._playerAction.GetCurrentUltimateLevel();
            var cost = this._playerAction.GetActionCost(type);
            this._ultimateButton.SetCost(cost);
            this._ultimateButton.SetInfoText("");
        }

        /// <summary>
        /// Scans backward from the slot before startIndex, then wraps around to scan from the end.
        /// If only the starting button is interactable, the wrap returns that button itself; if
        /// none is interactable, it returns null.
        /// </summary>
        private Button GetUpNavButton(int startIndex)
        {
            for (int i = startIndex - 1; i >= 0; i--)
            {
                var button = this._navActions[i];
                if (button.interactable)
                    return button;
            }

            for (int i = this._navActions.Length - 1; i >= 0; i--)
            {
                var button = this._navActions[i];
                if (button.interactable)
                    return button;
            }
            return null;
        }

        /// <summary>
        /// Works like GetUpNavButton in the other direction: scans forward, then wraps around to
        /// scan from the start.
        /// </summary>
        private Button GetDownNavButton(int startIndex)
        {
            for (int i = startIndex + 1; i < this._navActions.Length; i++)
            {
                var button = this._navActions[i];
                if (button.interactable)
                    return button;
            }
            for (int i = 0; i < this._navActions.Length; i++)
            {
                var button = this._navActions[i];
                if (button.interactable)
                    return button;
            }
            return null;
        }

        private void InteractableActionButtons(bool interactable)
        {
            foreach (var item in this._navActions)
                item.interactable = interactable;
        }

        /// <summary>
        /// Rebuilds the button states before choosing the default selection, so the first active
        /// button reflects the current rules. The single yield lets callers run this as a
        /// coroutine.
        /// </summary>
        public IEnumerator Show()
        {
            this._canvasGroup.alpha = 1;
            this._canvasGroup.interactable = true;
            this._canvasGroup.blocksRaycasts = true;
            this.UpdateButtonState();
            this.SetDefaultActiveButton();
            yield return null;
        }

        /// <summary>
        /// Deactivating every button also blocks their hotkeys, which keep polling in Update while
        /// the panel is hidden.
        /// </summary>
        public void Hide()
        {
            this._canvasGroup.alpha = 0;
            this._canvasGroup.interactable = false;
            this._canvasGroup.blocksRaycasts = false;
            this._talkingButton.Active(false);
            this._attackButton.Active(false);
            this._weaponButton.Active(false);
            this._blockButton.Active(false);
            this._ultimateButton.Active(false);
        }

        /// <summary>
        /// Clearing the selection and turning off Navigate auto-select keep focus from returning to
        /// these buttons while the other panel is open. The buttons' own active flags are left
        /// untouched.
        /// </summary>
        public void OnPanelOpen()
        {
            this._eventSystem.SetSelectedGameObject(null);
            this._activeNav = false;
            this.InteractableActionButtons(false);
        }

        public void OnPanelClose()
        {
            // Clearing the selection lets the next Navigate input pick the default button again
            // now that _activeNav is set.
            this._eventSystem.SetSelectedGameObject(null);
            this._activeNav = true;
            // While the panel is hidden its buttons stay inactive; Show sets them up again.
            if (this._canvasGroup.interactable)
                this.UpdateButtonState();
        }

        /// <summary>
        /// Each click handler restores the normal bar before dispatching; otherwise the hover
        /// preview would stay up.
        /// </summary>
        private void TalkingButtonClick()
        {
            this.ShowMpBar();
            CombatManager.Instance.Action(CombatActionType.嘴砲);
        }

        private void AttackButtonClick()
        {
            this.ShowMpBar();
            CombatManager.Instance.Action(CombatActionType.捅人);
        }

        private void WeaponButtonClick()
        {
            this.ShowMpBar();
            CombatManager.Instance.Action(CombatActionType.暗器);
        }

        private void BlockButtonClick()
        {
            this.ShowMpBar();
            CombatManager.Instance.Action(CombatActionType.備揍);
        }

        private void UltimateButtonClick()
        {
            this.ShowMpBar();
            // The ultimate click always sends 絕招1 to CombatManager, regardless of the level used
            // for the cost and preview.
            CombatManager.Instance.Action(CombatActionType.絕招1);
        }
    }
}
