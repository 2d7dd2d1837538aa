using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    /// <summary>
    /// One character of the relationships page. Choosing it turns its toggle on and raises the
    /// character to the page.
    /// </summary>
    public class SocialCharacterButton : MonoBehaviour
    {
        [SerializeField] private RelationshipStat _data;
        [SerializeField] private Toggle _toggleButton;
        [SerializeField] private RelationshipStatEvent _selectEvent;

        public RelationshipStat Data => _data;
        public bool Active => _data != null && _data.Active;

        public void ToggleActive()
        {
            _toggleButton.isOn = true;
            _selectEvent.Raise(_data);
        }
    }
}
