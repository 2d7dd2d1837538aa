/*
 * Debug panel for one relationship stat: Awake shows the stat's type in the name label, and
 * AddValue changes the stat and refreshes the value label.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class TestRelationshipStatPanel : MonoBehaviour
    {
        [SerializeField]
        private RelationshipStat _stat;

        [SerializeField]
        private Text _nameText;

        [SerializeField]
        private Text _valueText;

        public void Awake()
        {
            _nameText.text = _stat.Type.ToString();
        }

        public void Start()
        {
            UpdateValue();
        }

        public void AddValue(int value)
        {
            _stat.AddValue(value);
            UpdateValue();
        }

        public void UpdateValue()
        {
            // Also runs from Start, so the label shows the initial value.
            _valueText.text = _stat.Value.ToString();
        }
    }
}
