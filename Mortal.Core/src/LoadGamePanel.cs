/*
 * Drives the load-game screen: at startup it builds the numbered save slots from a prefab and
 * wires explicit gamepad and keyboard navigation between the recent-save button, the auto-save
 * column and the numbered column. Deleting a slot goes through a confirmation dialog. Either a
 * slot's own delete button or the delete input action on the focused slot opens it. Between
 * opening and confirming or cancelling, the panel holds the slot id and the object that had focus.
 * After a deletion, and whenever the panel opens, every slot re-reads its save data through
 * UpdateSlot. Navigation setup reads the generated slots, so CreateSlot must run before
 * SetButtonNavigation.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using NaughtyAttributes;
using OBB.Framework;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Mortal.Core
{
    public class LoadGamePanel : MonoBehaviour
    {
        /// <summary>
        /// Input action whose performed event asks to delete the focused slot; it is subscribed
        /// only while this component is enabled.
        /// </summary>
        [SerializeField]
        private InputActionReference _deleteAction;
        /// <summary>
        /// Number of numbered slots generated in Awake; slot ids run from 1 to this value, so the
        /// default gives 20 slots.
        /// </summary>
        [SerializeField]
        private int _slotCount = 20;
        [SerializeField, Label("自動記錄按鈕")]
        private Button _autoSaveButton;
        [SerializeField, Label("自動記錄槽")]
        private AutoSaveSlotPanel[] _autoSaveSlot;
        /// <summary>
        /// Replaced in CreateSlot by the generated panels, so any entries assigned in the inspector
        /// are discarded at startup.
        /// </summary>
        [SerializeField, Label("紀錄槽")]
        private LoadSlotPanel[] _saveSlots;
        [SerializeField, Label("最近存檔")]
        private RecentSaveSlotPanel _recentSavePanel;
        [SerializeField]
        private GameObject _slotPrefab;
        [SerializeField]
        private Transform _slotContainer;
        [SerializeField, Label("刪除確認")]
        private CommonPanel _deletePanel;
        [SerializeField, Label("取消刪除按鈕")]
        private Button _cancelDeleteButton;
        [SerializeField]
        private InputButton _closeButton;
        /// <summary>
        /// Set in Awake with no guard, so the last panel to wake is the one reached here, for
        /// example by LoadSlotPanel's delete button.
        /// </summary>
        public static LoadGamePanel Instance { get; private set; }
        /// <summary>
        /// Slot id waiting for confirmation; cleared once the slot is deleted.
        /// </summary>
        string _currentDeleteSlot = "";
        /// <summary>
        /// Object that had UI focus when the delete dialog opened, used to give focus back when it
        /// closes.
        /// </summary>
        GameObject _currentSelectableObject;

        private void Awake()
        {
            Instance = this;
            // Slots must exist before navigation is wired, because the navigation methods index
            // into _saveSlots.
            CreateSlot();
            SetButtonNavigation();
        }

        private void OnEnable()
        {
            _deleteAction.action.performed += DeleteActionPerformed;
        }

        private void OnDisable()
        {
            _deleteAction.action.performed -= DeleteActionPerformed;
        }

        private void DeleteActionPerformed(InputAction.CallbackContext obj)
        {
            // The key press has no target of its own, so the slot comes from whatever has UI
            // focus. Nothing happens when focus is empty, when the object has no ILoadGameSlot, or
            // when that slot holds no save.
            GameObject selectedObject = EventSystem.current.currentSelectedGameObject;
            if(selectedObject != null)
            {
                ILoadGameSlot loadGameSlot;
                if(selectedObject.TryGetComponent(out loadGameSlot))
                {
                    if (!loadGameSlot.IsEmpty)
                    {
                        OpenDeletePanel(loadGameSlot.Slot);
                    }
                }
            }
        }

        private void CreateSlot()
        {
            // 刪除物件
            foreach (Transform child in _slotContainer.transform)
            {
                // Destroy takes effect at the end of the frame, so the old slot objects still
                // exist while the new ones are instantiated below.
                Destroy(child.gameObject);
            }

            _saveSlots = null;
            List<LoadSlotPanel> loadSlotList = new List<LoadSlotPanel>();

            // Ids start at 1 rather than 0, and LoadSlotPanel.SetSlot pads them to three digits,
            // so i = 7 becomes slot "007".
            for (int i = 1; i <= this._slotCount; i++)
            {
                // Passing false places the new object by its local transform values under the
                // container rather than keeping its world position.
                GameObject gameObj = Instantiate(this._slotPrefab, this._slotContainer, false);
                LoadSlotPanel loadSlotPanel = gameObj.GetComponent<LoadSlotPanel>();
                loadSlotPanel.SetSlot(i);
                // Setup reads the save data right away, so each slot shows its state before the
                // panel is first opened.
                loadSlotPanel.Setup();
                loadSlotList.Add(loadSlotPanel);
            }

            _saveSlots = loadSlotList.ToArray();
        }

        private void SetButtonNavigation()
        {
            SetLoadPanelNavigation();
            SetAutoPanelNavigation();
            SetRecentPanelNavigation();
        }

        private void SetLoadPanelNavigation()
        {
            for (int i = 0; i < _saveSlots.Length; i++)
            {
                LoadSlotPanel loadGame = _saveSlots[i];

                // Navigation is a struct copy: the fields are edited on the copy and written back
                // at the end, otherwise the buttons would keep their old routing.
                Navigation slotButtonNavigation = loadGame.SlotButton.navigation;
                Navigation deleteButtonNavigation = loadGame.DeleteButton.navigation;

                // Explicit mode makes Unity follow only the links set here instead of searching
                // for neighbours automatically.
                slotButtonNavigation.mode = Navigation.Mode.Explicit;
                deleteButtonNavigation.mode = Navigation.Mode.Explicit;

                int upIndex = i - 1;
                int downIndex = i + 1;

                // Left from any numbered slot goes to the recent-save button; left from a delete
                // button goes back to its own slot button.
                slotButtonNavigation.selectOnLeft = _recentSavePanel.SlotButton;
                deleteButtonNavigation.selectOnLeft = loadGame.SlotButton;

                // Up and down link each slot to its neighbours without wrapping. With 20 slots,
                // index 5 goes up to 4 and down to 6; index 0 gets no up link here and index 19 no
                // down link. The first branch reads index 1, so at least two slots are expected.
                if (i == 0)
                {
                    Button nextSlot = _saveSlots[downIndex].SlotButton;
                    slotButtonNavigation.selectOnDown = nextSlot;
                    deleteButtonNavigation.selectOnDown = nextSlot;
                }
                else if (i == _saveSlots.Length - 1)
                {
                    Button prevSlot = _saveSlots[upIndex].SlotButton;
                    slotButtonNavigation.selectOnUp = prevSlot;
                    deleteButtonNavigation.selectOnUp = prevSlot;
                }
                else
                {
                    Button nextSlot = _saveSlots[downIndex].SlotButton;
                    Button prevSlot = _saveSlots[upIndex].SlotButton;

                    slotButtonNavigation.selectOnDown = nextSlot;
                    deleteButtonNavigation.selectOnDown = nextSlot;
                    slotButtonNavigation.selectOnUp = prevSlot;
                    deleteButtonNavigation.selectOnUp = prevSlot;
                }

                loadGame.SlotButton.navigation = slotButtonNavigation;
                loadGame.DeleteButton.navigation = deleteButtonNavigation;
            }
        }

        private void SetAutoPanelNavigation()
        {
            // Right from every auto-save slot and its delete button jumps to the first numbered
            // slot, so CreateSlot must have produced at least one slot.
            LoadSlotPanel _loadSlot1 = _saveSlots[0];

            for (int i = 0; i < _autoSaveSlot.Length; i++)
            {
                AutoSaveSlotPanel loadGame = _autoSaveSlot[i];

                Navigation slotButtonNavigation = loadGame.SlotButton.navigation;
                Navigation deleteButtonNavigation = loadGame.DeleteButton.navigation;
                slotButtonNavigation.mode = Navigation.Mode.Explicit;
                deleteButtonNavigation.mode = Navigation.Mode.Explicit;

                int upIndex = i - 1;
                int downIndex = i + 1;
                slotButtonNavigation.selectOnRight = _loadSlot1.SlotButton;
                deleteButtonNavigation.selectOnLeft = loadGame.SlotButton;
                deleteButtonNavigation.selectOnRight = _loadSlot1.SlotButton;

                // Same neighbour scheme as the numbered column, applied to the auto-save array;
                // the first entry likewise reads index 1.
                if (i == 0)
                {
                    Button nextSlot = _autoSaveSlot[downIndex].SlotButton;
                    slotButtonNavigation.selectOnDown = nextSlot;
                    deleteButtonNavigation.selectOnDown = nextSlot;
                }
                else if (i == _autoSaveSlot.Length - 1)
                {
                    Button prevSlot = _autoSaveSlot[upIndex].SlotButton;
                    slotButtonNavigation.selectOnUp = prevSlot;
                    deleteButtonNavigation.selectOnUp = prevSlot;
                }
                else
                {
                    Button nextSlot = _autoSaveSlot[downIndex].SlotButton;
                    Button prevSlot = _autoSaveSlot[upIndex].SlotButton;

                    slotButtonNavigation.selectOnDown = nextSlot;
                    deleteButtonNavigation.selectOnDown = nextSlot;
                    slotButtonNavigation.selectOnUp = prevSlot;
                    deleteButtonNavigation.selectOnUp = prevSlot;
                }

                loadGame.SlotButton.navigation = slotButtonNavigation;
                loadGame.DeleteButton.navigation = deleteButtonNavigation;
            }
        }

        private void SetRecentPanelNavigation()
        {
            LoadSlotPanel _loadSlot1 = _saveSlots[0];

            Navigation slotButtonNavigation = _recentSavePanel.SlotButton.navigation;
            slotButtonNavigation.mode = Navigation.Mode.Explicit;

            // Only the right link is set, pointing at the first numbered slot; the recent button's
            // other directions keep whatever the copied navigation already held.
            slotButtonNavigation.selectOnRight = _loadSlot1.SlotButton;
            _recentSavePanel.SlotButton.navigation = slotButtonNavigation;
        }

        public void OpenDeletePanel(string slot)
        {
            // Focus is captured before the dialog takes it, so CloseDeletePanel can hand it back.
            _currentSelectableObject = EventSystem.current.currentSelectedGameObject;

            _currentDeleteSlot = slot;
            _deletePanel.Show(true);
            // The close button stays hidden while the confirmation is up and is shown again in
            // CloseDeletePanel.
            _closeButton.SetActive(false);
        }

        public void CloseDeletePanel()
        {
            _deletePanel.Show(false);
            // The recent-save button is selected first as a fallback; if a focused object was
            // stored, selecting it next overrides that choice.
            _recentSavePanel.SlotButton.Select();
            _closeButton.SetActive(true);

            if (_currentSelectableObject != null)
            {
                _currentSelectableObject.GetComponent<Selectable>().Select();
            }
        }

        public void ConfirmDeleteSlot()
        {
            SaveSystem.Instance.DeleteSaveData(_currentDeleteSlot);
            // Refreshing before closing lets the emptied slot hide its delete button, which
            // LoadSlotPanel.Setup does when no data is found.
            UpdateSlot();
            _currentDeleteSlot = "";
            CloseDeletePanel();

            if (_currentSelectableObject != null)
            {
                // The stored object may be a delete button that Setup has just hidden, so focus
                // moves to the first child under that object's parent. This runs after
                // CloseDeletePanel and overrides its selection.
                _currentSelectableObject.transform.parent.GetChild(0).gameObject.GetComponent<Selectable>().Select();
            }
        }

        public void OnDeletePanelOpen()
        {
            // Focus starts on the cancel button, so the default choice in the dialog is not to
            // delete.
            _cancelDeleteButton.Select();
        }

        public void OnPanelOpen()
        {
            _recentSavePanel.SlotButton.Select();
            // Refreshing here picks up saves written since Awake built the slots.
            UpdateSlot();
        }

        private void UpdateSlot()
        {
            foreach (var data in _autoSaveSlot)
            {
                // Auto-save slots whose own GameObject is inactive are skipped; numbered slots and
                // the recent panel are always refreshed.
                if (data.gameObject.activeSelf)
                {
                    data.Setup();
                }
            }

            foreach (var data in _saveSlots)
            {
                data.Setup();
            }

            _recentSavePanel.Setup();
        }
    }
}
