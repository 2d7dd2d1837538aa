/*
 * Shows the player's remaining actions as a row of point items, one per possible action, with the
 * first FinalValue items turned on. Awake subscribes to the action-count stat, Start builds the
 * points, and each value change re-toggles them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mortal.Core
{
    public class PlayerActionInfoPanel : MonoBehaviour
    {
        [SerializeField] private GameObject _pointPrefab;
        [SerializeField] private Transform _container;

        private List<ToggleItemPanel> _items;
        private GameStat _stat;
        private int _max;

        private void Awake()
        {
            _items = new List<ToggleItemPanel>();
            // Subscribes in Awake, and OnDestroy unsubscribes the same handler.
            _stat = PlayerStatManagerData.Instance.Stats.Get(GameStatType.行動次數);

            _stat.OnValueChanged += ActionValueChange;
        }

        private void Start()
        {
            // Clears placeholder children first. Destroy takes effect at the end of the frame, and
            // the new points are added after this loop.
            foreach (Transform child in _container.transform)
            {
                Destroy(child.gameObject);
            }

            // The number of points is fixed here. Until Start has run, _max is 0, so value changes
            // update nothing.
            _max = PlayerStatManagerData.Instance.GetMaxActionCount();
            for (int i = 0; i < _max; i++)
            {
                GameObject c = Instantiate(_pointPrefab, _container, false);
                ToggleItemPanel panel = c.GetComponent<ToggleItemPanel>();
                _items.Add(panel);
            }

            for (int i = 0; i < _max; i++)
            {
                // For example, with 5 points and a value of 3, items 0, 1 and 2 are on and items 3
                // and 4 are off.
                _items[i].Toggle(i < _stat.FinalValue);
            }
        }

        private void OnDestroy()
        {
            _stat.OnValueChanged -= ActionValueChange;
        }

        private void ActionValueChange(int oldValue, int newValue, int min, int max)
        {
            Debug.Log($"value changed, {oldValue}, {newValue}, {min}, {max}");
            for (int i = 0; i < _max; i++)
            {
                _items[i].Toggle(i < newValue);
            }
        }
    }
}
