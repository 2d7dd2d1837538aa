using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Story
{
    /// <summary>
    /// One row of goods: its price, the count chosen with the add and minus buttons (0 up to the
    /// stock left), and a sold-out mark once nothing is left.
    /// </summary>
    public class ShopItemPanel : MonoBehaviour
    {
        [SerializeField] private Text _nameText;
        [SerializeField] private Text _moneyText;
        [SerializeField] private Text _countText;
        [SerializeField] private GameObject _soldText;
        [SerializeField] private Button _addButton;
        [SerializeField] private Button _minusButton;
        [SerializeField] private int _cost;
        [SerializeField] private int _maxCount;
        [SerializeField, TextArea] private string _description;

        private int _currentCount;

        public int Cost => _cost;
        public int CurrentCount => _currentCount;

        private void Awake()
        {
            _addButton.onClick.AddListener(AddButtonClick);
            _minusButton.onClick.AddListener(MinusButtonClick);
            UpdateContent();
        }

        public void AddButtonClick()
        {
            SetCount(_currentCount + 1);
        }

        public void MinusButtonClick()
        {
            SetCount(_currentCount - 1);
        }

        /// <summary>
        /// Selects the row and shows its name and description in the shop's dialog.
        /// </summary>
        public void SelectPanel()
        {
            if (_addButton.IsInteractable())
            {
                _addButton.Select();
            }

            GetComponentInParent<ShopPanel>().ShowDialog(_nameText.text, _description);
        }

        public void Deal()
        {
            _maxCount -= _currentCount;
            _currentCount = 0;
            UpdateContent();
        }

        private void SetCount(int count)
        {
            _currentCount = Mathf.Clamp(count, 0, _maxCount);
            UpdateContent();
            GetComponentInParent<ShopListPanel>().UpdateTotal();
        }

        private void UpdateContent()
        {
            _moneyText.text = _cost.ToString();
            _countText.text = _currentCount.ToString();
            _soldText.SetActive(_maxCount <= 0);
            // The buttons are usable only while the count can still move that way.
            _addButton.interactable = _currentCount < _maxCount;
            _minusButton.interactable = _currentCount > 0;
        }
    }
}
