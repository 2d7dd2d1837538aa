/*
 * Drives a three-tab bonus screen (property, social, flag) where the player spends fate-stat
 * points on stats and then commits or discards the changes. Open runs as a coroutine that shows
 * the panel and waits until PressCancel sets _pressCancel. OnPanelOpen rebuilds every row from the
 * stat data assets and selects the first property row. On each tab, the Active state of the save
 * and reset buttons records whether there are uncommitted edits; while it is set, switching tabs
 * or closing opens the confirm panel instead. Plus and minus input actions are forwarded to
 * whichever row the EventSystem currently has selected.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class FateBonusPanel : MonoBehaviour
    {
        [SerializeField]
        private InputActionReference _plusAction;
        [SerializeField]
        private InputActionReference _minusAction;
        [SerializeField]
        private float _canvasDuration = 1.0f;
        [SerializeField]
        private float _waitDuration = 2.0f;

        [SerializeField]
        private Selectable[] _interactableButtons;
        [SerializeField]
        private MenuToggleButton[] _menuToggleButtons;
        [SerializeField]
        private CommonPanel[] _panels;
        [SerializeField]
        private ToggleNavigationInputAction _toggleNavigateInputAction;
        [SerializeField]
        private GameObject _confirmBonusPanel;
        [SerializeField]
        private InputButton _closeButton_1;

        // Property 
        [SerializeField]
        private PlayerBonusStatData _propertyData;
        [SerializeField]
        private Transform _propertyContainer;
        [SerializeField]
        private MenuToggleButton _propertySaveButton;
        [SerializeField]
        private MenuToggleButton _propertyResetButton;
        /// <summary>
        /// Rows built by InitProperty, in the order of _propertyData.List; the row at index 0 is
        /// the one SetPropertySelected focuses.
        /// </summary>
        private List<FateBonusProperty> _propertyList = new List<FateBonusProperty>();

        // Social
        [SerializeField]
        private SocialBonusStatData _socialData;
        [SerializeField]
        private Transform _socialContainer;
        [SerializeField]
        private MenuToggleButton _socialSaveButton;
        [SerializeField]
        private MenuToggleButton _socialResetButton;
        private List<FateBonusSocial> _socialList = new List<FateBonusSocial>();

        // Flag 
        [SerializeField]
        private FlagBonusStatData _flagData;
        [SerializeField]
        private Transform _flagContainer;
        [SerializeField]
        private MenuToggleButton _flagSaveButton;
        [SerializeField]
        private MenuToggleButton _flagResetButton;
        private List<FateBonusFlag> _flagList = new List<FateBonusFlag>();


        [SerializeField]
        private CanvasGroup _canvasGroup;
        [SerializeField]
        private ScrollWindowBackground _scrollWindow;
        [SerializeField]
        private CommonPanel _commonPanel;

        [SerializeField]
        private InputActionAsset _inputActionAsset;

        private InputAction _submitAction;
        private InputAction _clickAction;

        /// <summary>
        /// Set by PressCancel only when no tab has pending edits, polled by the WaitUntil in Open,
        /// and cleared at the start of each Open.
        /// </summary>
        private bool _pressCancel;
        /// <summary>
        /// Index of the tab whose panel is shown: 0 property, 1 social, 2 flag. ShowPanel and
        /// ToggleMenuButton use the same index, so _panels and _menuToggleButtons must share this
        /// order.
        /// </summary>
        private int _currentTab;
        /// <summary>
        /// Selection stashed by OpenConfirmPanel and restored by CloseConfirmPanel; it is null if
        /// nothing was selected when the confirm panel opened.
        /// </summary>
        private GameObject _currentSelectedObject;

        private void Awake()
        {
            // The canvas group starts out neither catching raycasts nor interactable.
            _canvasGroup.blocksRaycasts = false;
            _canvasGroup.interactable = false;
        }

        private void OnEnable()
        {
            // Paired with the removals in OnDisable, so plus and minus input reaches the rows only
            // while this component is enabled.
            _plusAction.action.performed += PlusActionPerformed;
            _minusAction.action.performed += MinusActionPerformed;
        }

        private void OnDisable()
        {
            _plusAction.action.performed -= PlusActionPerformed;
            _minusAction.action.performed -= MinusActionPerformed;
        }

        private void PlusActionPerformed(InputAction.CallbackContext context)
        {
            AddSelectedBonusItem();
        }

        private void MinusActionPerformed(InputAction.CallbackContext context)
        {
            MinusSelectedBonusItem();
        }

        /// <summary>
        /// Acts on whatever the EventSystem has selected. If nothing is selected, or the selection
        /// has no IFateBonusValue, the input is ignored. OpenConfirmPanel clears the selection, so
        /// this does nothing while the confirm panel is open.
        /// </summary>
        private void AddSelectedBonusItem()
        {
            GameObject selectedGameObject = EventSystem.current.currentSelectedGameObject;
            if (selectedGameObject != null && selectedGameObject.TryGetComponent(out IFateBonusValue fateValue))
            {
                fateValue.AddPoint();
            }
        }

        /// <summary>
        /// Uses the same lookup as AddSelectedBonusItem. On a social row MinusPoint has an empty
        /// body, so this input changes nothing there.
        /// </summary>
        private void MinusSelectedBonusItem()
        {
            GameObject selectedGameObject = EventSystem.current.currentSelectedGameObject;
            if (selectedGameObject != null && selectedGameObject.TryGetComponent(out IFateBonusValue fateValue))
            {
                fateValue.MinusPoint();
            }
        }

        /// <summary>
        /// The caller must run this with StartCoroutine. _pressCancel is cleared first so a cancel
        /// left over from an earlier session does not end this one at once. The panel hides only
        /// after PressCancel finds no pending edits.
        /// </summary>
        public IEnumerator Open()
        {
            _pressCancel = false;
            _commonPanel.Show(true);
            yield return new WaitUntil(() => _pressCancel);
            _commonPanel.Show(false);
        }

        /// <summary>
        /// Order matters here. Rows are rebuilt before anything is selected. CloseConfirmPanel
        /// restores the stashed selection, and SetPropertySelected then replaces it with the first
        /// property row. _propertyList must not be empty, or the index in SetPropertySelected
        /// throws.
        /// </summary>
        public void OnPanelOpen()
        {
            InitData();
            ShowPanel(0);
            ToggleMenuButton(0);
            _currentTab = 0;
            CloseConfirmPanel();
            StartCoroutine(_scrollWindow.Open());
            SetPropertySelected();
        }

        /// <summary>
        /// If any tab has unsaved edits, the confirm panel opens and the Open coroutine keeps
        /// waiting; otherwise setting the flag lets it finish.
        /// </summary>
        public void PressCancel()
        {
            if (CheckAllEnableButton())
            {
                OpenConfirmPanel();
            }
            else
            {
                _pressCancel = true;
            }
        }

        private void InitData()
        {
            InitProperty();
            InitSocial();
            InitFlag();
        }

        private void EnableMenuButton(MenuToggleButton button, bool active)
        {
            // Sets the active state before calling Init on the button.
            button.SetActive(active);
            button.Init();
        }

        /// <summary>
        /// Each tab's save and reset buttons are switched on together by its Enable method and off
        /// together by its Init, Save and Reset methods. So either button being Active means that
        /// tab has uncommitted edits.
        /// </summary>
        private bool CheckAllEnableButton()
        {
            return CheckPropertyEnableButton() || CheckSocialEnableButton() || CheckFlagEnableButton();
        }

        private bool CheckPropertyEnableButton()
        {
            return _propertyResetButton.Active || _propertySaveButton.Active;
        }

        private bool CheckSocialEnableButton()
        {
            return _socialResetButton.Active || _socialSaveButton.Active;
        }

        private bool CheckFlagEnableButton()
        {
            return _flagResetButton.Active || _flagSaveButton.Active;
        }

        /// <summary>
        /// Each call instantiates a new row per model under the container and replaces the list.
        /// Rows from an earlier call are destroyed first.
        /// </summary>
        private void InitProperty()
        {
            // Pending-edit state is cleared before rebuilding, because the new rows start with no
            // points added.
            EnableMenuButton(_propertyResetButton, false);
            EnableMenuButton(_propertySaveButton, false);

            // Unity defers Destroy to the end of the frame, so the old rows remain under the
            // container alongside the new ones until then.
            foreach (FateBonusProperty oldProperty in _propertyList)
            {
                Destroy(oldProperty.gameObject);
            }
            _propertyList = new List<FateBonusProperty>();
            foreach (FateBonusPropertyModel model in _propertyData.List)
            {
                // Instantiated with worldPositionStays false, so each row keeps the prefab's local
                // placement under the container. Setup takes the stat's current value as the row's
                // default.
                GameObject fateBonusPropertyPrefab = Instantiate(model.Prefab, _propertyContainer, false);
                FateBonusProperty property = fateBonusPropertyPrefab.GetComponent<FateBonusProperty>();
                property.Setup(model.Stat);
                _propertyList.Add(property);
            }
        }

        /// <summary>
        /// Commits every row's pending points to its stat, then refreshes the buttons on all three
        /// tabs, because each row's enabled state also depends on its fate stat.
        /// </summary>
        public void SaveProperty()
        {
            foreach (FateBonusProperty property in _propertyList)
            {
                property.ModifyExecute();
            }
            UpdateAllModifyButton();
            EnableMenuButton(_propertyResetButton, false);
            EnableMenuButton(_propertySaveButton, false);
        }

        /// <summary>
        /// Each row refunds the fate points it spent and restores its stat to the default captured
        /// at Setup or at the last commit.
        /// </summary>
        public void ResetProperty()
        {
            foreach (FateBonusProperty property in _propertyList)
            {
                property.ResetToDefault();
            }
            UpdateAllModifyButton();
            EnableMenuButton(_propertyResetButton, false);
            EnableMenuButton(_propertySaveButton, false);
        }

        /// <summary>
        /// Marks the property tab as having pending edits; CheckPropertyEnableButton reports true
        /// until SaveProperty, ResetProperty or InitProperty clears it.
        /// </summary>
        public void EnableProperyButton()
        {
            EnableMenuButton(_propertyResetButton, true);
            EnableMenuButton(_propertySaveButton, true);
        }

        /// <summary>
        /// Throws if _propertyList is empty, and does nothing if the first row has no Selectable.
        /// </summary>
        public void SetPropertySelected()
        {
            if (_propertyList[0].TryGetComponent(out Selectable selectable))
            {
                selectable.Select();
            }
        }

        /// <summary>
        /// Same rebuild as InitProperty, applied to social rows built from _socialData.List under
        /// _socialContainer.
        /// </summary>
        private void InitSocial()
        {
            EnableMenuButton(_socialSaveButton, false);
            EnableMenuButton(_socialResetButton, false);

            foreach (FateBonusSocial oldSocial in _socialList)
            {
                Destroy(oldSocial.gameObject);
            }
            _socialList = new List<FateBonusSocial>();
            foreach (FateBonusSocialModel model in _socialData.List)
            {
                GameObject prefab = Instantiate(model.Prefab, _socialContainer, false);
                var social = prefab.GetComponent<FateBonusSocial>();
                social.Setup(model.Stat);
                _socialList.Add(social);
            }
        }

        /// <summary>
        /// Same commit flow as SaveProperty, applied to the social rows.
        /// </summary>
        public void SaveSocial()
        {
            foreach (FateBonusSocial social in _socialList)
            {
                social.ModifyExecute();
            }
            UpdateAllModifyButton();
            EnableMenuButton(_socialSaveButton, false);
            EnableMenuButton(_socialResetButton, false);
        }

        /// <summary>
        /// Same refund-and-restore flow as ResetProperty, applied to the social rows.
        /// </summary>
        public void ResetSocial()
        {
            foreach (FateBonusSocial social in _socialList)
            {
                social.ResetToDefault();
            }
            UpdateAllModifyButton();
            EnableMenuButton(_socialSaveButton, false);
            EnableMenuButton(_socialResetButton, false);
        }

        public void EnableSocialButton()
        {
            EnableMenuButton(_socialSaveButton, true);
            EnableMenuButton(_socialResetButton, true);
        }

        /// <summary>
        /// Same as SetPropertySelected; throws if _socialList is empty.
        /// </summary>
        public void SetSocialSelected()
        {
            if (_socialList[0].TryGetComponent(out Selectable selectable))
            {
                selectable.Select();
            }
        }

        /// <summary>
        /// Same rebuild as InitProperty, applied to flag rows built from _flagData.List under
        /// _flagContainer.
        /// </summary>
        private void InitFlag()
        {
            EnableMenuButton(_flagSaveButton, false);
            EnableMenuButton(_flagResetButton, false);

            foreach (FateBonusFlag oldFlag in _flagList)
            {
                Destroy(oldFlag.gameObject);
            }
            _flagList = new List<FateBonusFlag>();
            foreach (FateBonusFlagModel model in _flagData.List)
            {
                GameObject prefab = Instantiate(model.Prefab, _flagContainer, false);
                var flag = prefab.GetComponent<FateBonusFlag>();
                flag.Setup(model.Stat);
                _flagList.Add(flag);
            }
        }

        /// <summary>
        /// Same commit flow as SaveProperty, applied to the flag rows.
        /// </summary>
        public void SaveFlag()
        {
            foreach (FateBonusFlag flag in _flagList)
            {
                flag.ModifyExecute();
            }
            UpdateAllModifyButton();
            EnableMenuButton(_flagSaveButton, false);
            EnableMenuButton(_flagResetButton, false);
        }

        public void ResetFlag()
        {
            foreach (FateBonusFlag flag in _flagList)
            {
                flag.ResetToDefault();
            }
            UpdateAllModifyButton();
            EnableMenuButton(_flagSaveButton, false);
            EnableMenuButton(_flagResetButton, false);
        }

        public void EnableFlagButton()
        {
            EnableMenuButton(_flagSaveButton, true);
            EnableMenuButton(_flagResetButton, true);
        }

        /// <summary>
        /// Same as SetPropertySelected; throws if _flagList is empty.
        /// </summary>
        public void SetFlagSelected()
        {
            if (_flagList[0].TryGetComponent(out Selectable selectable))
            {
                selectable.Select();
            }
        }

        /// <summary>
        /// Each row recomputes its own add and minus buttons from its default, its pending change
        /// and its fate stat.
        /// </summary>
        public void UpdateAllModifyButton()
        {
            foreach (FateBonusProperty property in _propertyList)
            {
                property.UpdateButton();
            }
            foreach (FateBonusSocial social in _socialList)
            {
                social.UpdateButton();
            }
            foreach (FateBonusFlag flag in _flagList)
            {
                flag.UpdateButton();
            }
        }

        /// <summary>
        /// Re-enables the tab buttons and the close button, then restores the selection stashed by
        /// OpenConfirmPanel.
        /// </summary>
        public void CloseConfirmPanel()
        {
            _confirmBonusPanel.SetActive(false);
            _closeButton_1.SetActive(true);
            InteractableButtons(true);
            SetSelectedObject();
        }

        /// <summary>
        /// Disables the tab buttons and hides the close button. It then stashes and clears the
        /// EventSystem selection, so plus and minus input find nothing selected while the confirm
        /// panel is up.
        /// </summary>
        public void OpenConfirmPanel()
        {
            _confirmBonusPanel.SetActive(true);
            _closeButton_1.SetActive(false);
            InteractableButtons(false);
            SaveCurrentSelectedObject();
        }

        /// <summary>
        /// The false branch only clears the Toggle on the panel's own object; it changes neither
        /// _currentTab nor the visible panel.
        /// </summary>
        public void TogglePropertyPanel(bool toggle)
        {
            if (toggle)
            {
                ChangePanel(0);
            }
            else
            {
                TogglePanel(0, false);
            }
        }

        public void ToggleSocialPanel(bool toggle)
        {
            if (toggle)
            {
                ChangePanel(1);
            }
            else
            {
                TogglePanel(1, false);
            }
        }

        public void ToggleFlagPanel(bool toggle)
        {
            if (toggle)
            {
                ChangePanel(2);
            }
            else
            {
                TogglePanel(2, false);
            }
        }

        /// <summary>
        /// Checks the tab being left, not the target. Example: on tab 0 with pending property
        /// edits, ChangePanel(1) opens the confirm panel, re-highlights tab 0 and resets navigation
        /// to index 0, so the view stays on properties. With no pending edits it shows panel 1 and
        /// sets _currentTab to 1.
        /// </summary>
        public void ChangePanel(int index)
        {
            bool enableButton = false;
            // A _currentTab outside 0 to 2 matches no case and counts as having no pending edits.
            switch (_currentTab)
            {
                case 0:
                    enableButton = CheckPropertyEnableButton();
                    break;
                case 1:
                    enableButton = CheckSocialEnableButton();
                    break;
                case 2:
                    enableButton = CheckFlagEnableButton();
                    break;
            }

            if (enableButton)
            {
                OpenConfirmPanel();
                ToggleMenuButton(_currentTab);
                _toggleNavigateInputAction.SetCurrentIndex(_currentTab);
            }
            else
            {
                ShowPanel(index);
                ToggleMenuButton(index);
                _currentTab = index;
            }
        }

        /// <summary>
        /// Hides every panel before showing the one at index, which must be a valid index into
        /// _panels.
        /// </summary>
        private void ShowPanel(int index)
        {
            foreach (CommonPanel panel in _panels)
            {
                panel.Show(false);
            }
            _panels[index].Show(true);
        }

        private void TogglePanel(int index, bool toggle)
        {
            // GetComponent returns null if the panel's object has no Toggle, and this line then
            // throws.
            _panels[index].GetComponent<Toggle>().isOn = toggle;
        }

        /// <summary>
        /// Leaves exactly one menu button toggled on, the one at index.
        /// </summary>
        private void ToggleMenuButton(int index)
        {
            foreach (MenuToggleButton toggleButton in _menuToggleButtons)
            {
                toggleButton.Toggle(false);
            }
            _menuToggleButtons[index].Toggle(true);
        }
        private void InteractableButtons(bool interactable)
        {
            foreach (Selectable button in _interactableButtons)
            {
                button.interactable = interactable;
            }
        }

        private void SaveCurrentSelectedObject()
        {
            _currentSelectedObject = EventSystem.current.currentSelectedGameObject;
            EventSystem.current.SetSelectedGameObject(null);
        }

        private void SetSelectedObject()
        {
            EventSystem.current.SetSelectedGameObject(_currentSelectedObject);
        }
    }
}
