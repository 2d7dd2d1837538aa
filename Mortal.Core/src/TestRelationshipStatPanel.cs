/*
 * Debug row showing a relationship stat's type and value; AddValue changes the stat and then
 * refreshes the text.
 */
namespace Mortal.Core
{
    using UnityEngine;
    using UnityEngine.UI;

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
            // The label is Type's ToString, not a localized string.
            this._nameText.text = this._stat.Type.ToString();
        }

        public void Start()
        {
            this.UpdateValue();
        }

        public void AddValue(int value)
        {
            this._stat.AddValue(value);
            // The text is refreshed by hand because this panel does not subscribe to stat changes.
            this.UpdateValue();
        }

        public void UpdateValue()
        {
            this._valueText.text = this._stat.Value.ToString();
        }
    }
}
