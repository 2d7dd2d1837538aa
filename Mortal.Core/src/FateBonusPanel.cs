/*
 * Runs the new-game fate-bonus screen. Open shows the common panel and waits until ConfirmStart
 * sets _isFinished. OnPanelOpen rebuilds a row for each stat, relationship and flag from the data
 * assets, resets tabs and the confirm dialog, and focuses the first property row. Plus and minus
 * input actions act on whichever selected object carries IFateBonusValue. ConfirmStart commits
 * every row and stores the sum of six stats' default deltas in a flag, while ResetAll refunds
 * every row's spent points.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class FateBonusPanel : MonoBehaviour
    {
        [SerializeField]
        private float _canvasDuration = 1f;
        [SerializeField]
        private float _waitDuration = 2f;

        [SerializeField]
        private InputActionReference _plusAction;
        [SerializeField]
        private InputActionReference _minusAction;

        /// <summary>
        /// These lists are rebuilt on each OnPanelOpen. Their order (properties, socials, flags)
        /// sets the order of GetAllItems.
        /// </summary>
        private List<FateBonusProperty> _propertyList = new List<FateBonusProperty>();
        private List<FateBonusSocial> _socialList = new List<FateBonusSocial>();
        private List<FateBonusFlag> _flagList = new List<FateBonusFlag>();

        [SerializeField]
        private Selectable[] _interactableButtons;

        [SerializeField]
        private MenuToggleButton[] _menuToggleButtons;

        [SerializeField]
        private CommonPanel[] _panels;

        [SerializeField]
        [Label("開始遊戲確認視窗")]
        private GameObject _confirmBonusPanel;

        [SerializeField]
        [Label("確認視窗預設選取(確定按鈕)")]
        private Selectable _confirmSelected;

        [SerializeField]
        private PlayerBonusStatData _propertyData;
        [SerializeField]
        private Transform _propertyContainer;
        [SerializeField]
        private SocialBonusStatData _socialData;
        [SerializeField]
        private Transform _socialContainer;
        [SerializeField]
        private FlagBonusStatData _flagData;
        [SerializeField]
        private Transform _flagContainer;

        [SerializeField]
        private CanvasGroup _canvasGroup;

        [SerializeField]
        private ScrollWindowBackground _scrollWindow;

        [SerializeField]
        private CommonPanel _commonPanel;

        [SerializeField]
        private InputActionAsset _inputActionAsset;

        [SerializeField]
        private FlagData _statCostFlagData;

        private InputAction _submitAction;
        private InputAction _clickAction;

        /// <summary>
        /// Set by ConfirmStart and awaited by Open. ConfirmStart also checks it, so a second
        /// confirmation does not commit again.
        /// </summary>
        private bool _isFinished;

        private int _currentTab;
        
        /// <summary>
        /// Holds the selection saved when the confirm dialog opens, so CloseConfirmPanel can
        /// restore it.
        /// </summary>
        private GameObject _currentSelectedObject;

        private void Awake()
        {
            _canvasGroup.blocksRaycasts = false;
            _canvasGroup.interactable = false;
        }

        /// <summary>
        /// Subscribing in OnEnable and unsubscribing in OnDisable means the shortcuts act only
        /// while this object is active.
        /// </summary>
        private void OnEnable()
        {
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

        private void AddSelectedBonusItem()
        {
            // Nothing happens when no object is selected or the selected object has no
            // IFateBonusValue component.
            var obj = EventSystem.current.currentSelectedGameObject;

            if (obj != null && obj.TryGetComponent<IFateBonusValue>(out var bonusValue))
            {
                bonusValue.AddPoint();
            }
        }

        private void MinusSelectedBonusItem()
        {
            var obj = EventSystem.current.currentSelectedGameObject;

            if (obj != null && obj.TryGetComponent<IFateBonusValue>(out var bonusValue))
            {
                bonusValue.MinusPoint();
            }
        }

        public IEnumerator Open()
        {
            _isFinished = false;

            _commonPanel.Show(true);
            
            yield return new WaitUntil(() => _isFinished);

            _commonPanel.Show(false);
        }

        public void OnPanelOpen()
        {
            // Rows are created first, so the selection made by SetPropertySelected at the end
            // lands on a fresh row. That call also replaces whatever selection CloseConfirmPanel
            // restores.
            InitData();
            //UI介面初始設定
            ShowPanel(0);
            ToggleMenuButton(0);
            _currentTab = 0;
            CloseConfirmPanel();
            //捲動開啟
            StartCoroutine(_scrollWindow.Open());
            
            SetPropertySelected();
        }

        public void OpenStartConfirm()
        {
            OpenConfirmPanel();
        }

        public void ConfirmStart()
        {
            if(_isFinished)
            {
                return;
            }

            //確認後所有參數都要更新到資料。
            foreach (var item in GetAllItems())
            {
                item.ModifyExecute();
            }

            //繼承點數總和檢查
            int statTotalDelta = 0;
            var statManager = PlayerStatManagerData.Instance;
            statTotalDelta += statManager.Stats.Get(GameStatType.體力).GetDefaultDelta();
            statTotalDelta += statManager.Stats.Get(GameStatType.內力).GetDefaultDelta();
            statTotalDelta += statManager.Stats.Get(GameStatType.輕功).GetDefaultDelta();
            statTotalDelta += statManager.Stats.Get(GameStatType.武功刀劍).GetDefaultDelta();
            statTotalDelta += statManager.Stats.Get(GameStatType.武功拳掌).GetDefaultDelta();
            statTotalDelta += statManager.Stats.Get(GameStatType.武功暗器).GetDefaultDelta();
            Debug.Log($"繼承數值加成總和:{statTotalDelta}");
            _statCostFlagData.State = statTotalDelta;
            
            _confirmBonusPanel.SetActive(false);
            _isFinished = true;
        }

        /// <summary>
        /// 一次重製所有
        /// </summary>
        public void ResetAll()
        {
            foreach (var item in GetAllItems())
            {
                item.ResetToDefault();
            }
            
            // Refunds change the shared fate pool, so every row's buttons are re-evaluated for
            // affordability.
            UpdateAllModifyButton();
        }

        /// <summary>
        /// Yields lazily, walking the three lists in order on each enumeration.
        /// </summary>
        private IEnumerable<FateBonusItem> GetAllItems()
        {
            foreach (var item in _propertyList)
            {
                yield return item;
            }
            foreach (var item in _socialList)
            {
                yield return item;
            }
            foreach (var item in _flagList)
            {
                yield return item;
            }
        }

        private void InitData()
        {
            InitProperty();
            InitSocial();
            InitFlag();
        }

        /// <summary>
        /// Hides each instance before Destroy, since destruction is deferred to the end of the
        /// frame. The null check skips entries Unity already destroyed. The list is emptied
        /// afterwards.
        /// </summary>
        private void ClearItems<T>(List<T> list) where T : Component
        {
            foreach (var item in list)
            {
                if(item != null)
                {
                    item.gameObject.SetActive(false);
                    Destroy(item.gameObject);
                }
            }
            list.Clear();
        }

        private void InitProperty()
        {
            ClearItems(_propertyList);
            
            foreach (var stat in _propertyData.List)
            {
                // Each data entry brings its own prefab. The instance is parented to the container
                // without keeping its world position, and Setup binds the stat and captures its
                // baseline.
                var item = Instantiate(stat.Prefab, _propertyContainer, false).GetComponent<FateBonusProperty>();
                item.Setup(stat.Stat);
                _propertyList.Add(item);
            }
        }

        public void SetPropertySelected()
        {
            // Focuses the first row of the list, if there is one and it has a Selectable.
            if (_propertyList.Count > 0 && _propertyList[0].TryGetComponent<Selectable>(out var selectable))
            {
                selectable.Select();
            }
        }

        private void InitSocial()
        {
            ClearItems(_socialList);
            
            foreach (var stat in _socialData.List)
            {
                var item = Instantiate(stat.Prefab, _socialContainer, false).GetComponent<FateBonusSocial>();
                item.Setup(stat.Stat);
                _socialList.Add(item);
            }
        }
        
        public void SetSocialSelected()
        {
            if (_socialList.Count > 0 && _socialList[0].TryGetComponent<Selectable>(out var selectable))
            {
                selectable.Select();
            }
        }

        private void InitFlag()
        {
            ClearItems(_flagList);
            
            foreach (var stat in _flagData.List)
            {
                var item = Instantiate(stat.Prefab, _flagContainer, false).GetComponent<FateBonusFlag>();
                item.Setup(stat.Stat);
                _flagList.Add(item);
            }
        }
        
        public void SetFlagSelected()
        {
            if (_flagList.Count > 0 && _flagList[0].TryGetComponent<Selectable>(out var selectable))
            {
                selectable.Select();
            }
        }

        /// <summary>
        /// Spending in one row lowers the pool that every row draws from, so all rows re-check
        /// which steps they can afford.
        /// </summary>
        public void UpdateAllModifyButton()
        {
            foreach (var item in GetAllItems())
            {
                item.UpdateButton();
            }
        }
        
        public void CloseConfirmPanel()
        {
            _confirmBonusPanel.SetActive(false);
            InteractableButtons(true);
            SetSelectedObject();
        }

        /// <summary>
        /// Makes the confirm dialog modal. It disables the listed selectables, stores the current
        /// selection and clears it, then focuses the confirm button if one is assigned.
        /// </summary>
        private void OpenConfirmPanel()
        {
            _confirmBonusPanel.SetActive(true);
            InteractableButtons(false);
            SaveCurrentSelectedObject();
            if (_confirmSelected != null)
            {
                _confirmSelected.Select();
            }
        }

        /// <summary>
        /// Index 0 is properties, 1 is social and 2 is flags, matching _panels and
        /// _menuToggleButtons. Turning a tab off clears that panel's Toggle instead of switching
        /// tabs.
        /// </summary>
        public void TogglePropertyPanel(bool toggle)
        {
            if(toggle)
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
            if(toggle)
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
            if(toggle)
            {
                ChangePanel(2);
            }
            else
            {
                TogglePanel(2, false);
            }
        }

        public void ChangePanel(int index)
        {
            ShowPanel(index);
            ToggleMenuButton(index);
            _currentTab = index;
        }

        /// <summary>
        /// Hides every panel, then shows the one at index. The index must be within _panels.
        /// </summary>
        private void ShowPanel(int index)
        {
            foreach (var panel in _panels)
            {
                panel.Show(false);
            }
            _panels[index].Show(true);
        }

        private void TogglePanel(int index, bool toggle)
        {
            // Requires a Toggle component on the panel's GameObject.
            _panels[index].GetComponent<Toggle>().isOn = toggle;
        }

        private void ToggleMenuButton(int index)
        {
            foreach (var button in _menuToggleButtons)
            {
                button.Toggle(false);
            }
            _menuToggleButtons[index].Toggle(true);
        }

        private void InteractableButtons(bool interactable)
        {
            foreach (var b in _interactableButtons)
            {
                b.interactable = interactable;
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
