/*
 * Shows one talent's name and level across several text copies, and publishes its description key
 * through a string event. Setup must run first. OnItemSelected then raises the key on selection
 * and null on deselection.
 */
using UnityEngine;
using UnityEngine.UI;
using OBB.Framework.ScriptableEvent;

namespace Mortal.Core
{
    public class CombatSkillTextPanel : MonoBehaviour
    {
        [SerializeField]
        private StringGameEvent _event;

        [SerializeField]
        private Text[] _nameText;

        [SerializeField]
        private Text[] _levelText;

        private string _descKey = "";
        private PlayerTalentData _data;

        public void Setup(PlayerTalentData data, int level)
        {
            _data = data;
            var name = LocalizationManager.Instance.LocaleResolver.GetString(data.GetIdKey());
            foreach (var n in _nameText)
            {
                n.text = name;
            }

            // Level text is "Lv" plus the number, so level 3 gives Lv3. It is empty when the
            // talent's DisplayLevel is off.
            var lv = _data.DisplayLevel ? $"Lv{level}" : "";
            foreach (var n in _levelText)
            {
                n.text = lv;
            }
            _descKey = "PlayerTalent/Desc/" + data.Id;
        }

        public void OnItemSelected(bool selected)
        {
            if (selected)
                _event.Raise(_descKey);
            else
                _event.Raise(null);
        }
    }
}
