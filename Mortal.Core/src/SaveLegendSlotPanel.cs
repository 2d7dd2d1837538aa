using UnityEngine;
using UnityEngine.UI;
using OBB.Framework.ScriptableEvent;

namespace Mortal.Core
{
    /// <summary>
    /// Legend save slot of the ending screen. Unlike the load side, an empty slot can be clicked:
    /// the click raises the slot number, filled or not, to ask where to save.
    /// </summary>
    public class SaveLegendSlotPanel : MonoBehaviour
    {
        [SerializeField]
        private int _slot = 1;
        [SerializeField]
        private GameObject _normal, _empty;
        [SerializeField]
        private Text[] _slotText;
        [SerializeField]
        private Button _button;
        [SerializeField]
        private IntegerGameEvent _clickEvent;

        private LegendSave _currentData;
        public bool HasSaveData => _currentData != null;

        private void Awake()
        {
            Setup();
        }

        public void Setup()
        {
            _currentData = SaveSystem.Instance.GetLegendSaveData(_slot);
            foreach (var item in _slotText)
            {
                item.text = _slot.ToString();
            }
            _normal.SetActive(HasSaveData);
            _empty.SetActive(!HasSaveData);
        }

        public void SelectButton()
        {
            _button.Select();
        }

        public void OnPanelClick()
        {
            _clickEvent.Raise(_slot);
        }
    }
}
