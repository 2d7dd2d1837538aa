/*
 * Shows the player's remaining action count as a row of toggle points. Awake subscribes to the
 * action-count stat. Start rebuilds one point per maximum action and lights the first FinalValue
 * of them, and each later change relights the points from the new value.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mortal.Core
{
    public class PlayerActionInfoPanel : MonoBehaviour
    {
        [SerializeField]
        private GameObject _pointPrefab;
        [SerializeField]
        private Transform _container;

        private List<ToggleItemPanel> _items;
        private GameStat _stat;

        private int _max;

        private void Awake()
        {
            _items = new List<ToggleItemPanel>();

            _stat = PlayerStatManagerData.Instance.Stats.Get(GameStatType.行動次數);
            _stat.OnValueChanged += ActionValueChange;
        }

        private void Start()
        {
            // Destroy is deferred to the end of the frame, so the old children still exist during
            // this loop but are gone by the next frame.
            foreach (Transform t in _container.transform)
            {
                Destroy(t.gameObject);
            }

            _max = PlayerStatManagerData.Instance.GetMaxActionCount();
            for (var i = 0; i < _max; i++)
            {
                var obj = Instantiate(_pointPrefab, _container, false);
                var panel = obj.GetComponent<ToggleItemPanel>();
                _items.Add(panel);
            }

            // Points whose index is below the value are on; for example max 3 and value 2 gives
            // on, on, off.
            for (var i = 0; i < _max; i++)
            {
                _items[i].Toggle(i < _stat.FinalValue);
            }
        }

        /// <summary>
        /// The stat is held by PlayerStatManagerData.Instance, not by this panel, so the handler is
        /// removed here to stop calls into a destroyed panel.
        /// </summary>
        private void OnDestroy()
        {
            _stat.OnValueChanged -= ActionValueChange;
        }

        private void ActionValueChange(int oldValue, int newValue, int min, int max)
        {
            Debug.Log($"value changed, {oldValue}, {newValue}, {min}, {max}");
            // Uses _max from Start and ignores the max argument. A change before Start therefore
            // finds _max at 0 and does nothing, and a raised maximum adds no points.
            for (var i = 0; i < _max; i++)
            {
                _items[i].Toggle(i < newValue);
            }
        }
    }
}
