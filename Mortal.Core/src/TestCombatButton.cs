/*
 * Debug button labelled with a combat key. A click starts that combat through TestCombatManager.
 */
namespace Mortal.Core
{
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class TestCombatButton : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField]
        private Text _text;

        [SerializeField]
        private string _key = "";

        private void OnEnable()
        {
            // The label is refreshed each time the object is enabled.
            this._text.text = this._key;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            TestCombatManager.Instance.TestCombat(this._key);
        }
    }
}
