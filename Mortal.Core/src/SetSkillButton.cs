/*
 * One skill slot that mirrors a BattleSkill field of PlayerStatManagerData. On enable it looks up
 * the stored key in the skill collection and shows that skill's icon. Setup changes only the
 * display and the cached data, and UpdatePlayerSkill then writes the key back, as SetEmpty does.
 * Click and submit both raise the same event with this button.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Mortal.Core
{
    /// <summary>
    /// One equip slot of the skill loadout, 1 to 4 as PlayerStatManagerData.BattleSkill_1..4. Click
    /// or submit raises the slot event; BattleSkillPanel then fills or empties it.
    /// </summary>
    public class SetSkillButton : MonoBehaviour, IPointerClickHandler, ISubmitHandler
    {
        [SerializeField]
        private int _index = 1;

        [SerializeField]
        private BattleSkillDataCollection _skillData;

        [SerializeField]
        private Image _icon;

        [SerializeField]
        private SetSkillButtonEvent _clickEvent;

        [SerializeField]
        private InputActionAsset _inputActionAsset;

        [SerializeField]
        private string _inputActionPath = "";

        [SerializeField]
        private Text _keyText;

        private BattleSkillData _currentData;

        public BattleSkillData Data => _currentData;
        public int Index => _index;

        private void OnEnable()
        {
            // Shows the skill the player has in this slot.
            Setup(_skillData.GetByKey(GetPlayerSkillKey()));
        }

        /// <summary>
        /// Null data hides the icon instead of showing an empty sprite.
        /// </summary>
        public void Setup(BattleSkillData data)
        {
            _currentData = data;
            _icon.sprite = data != null ? data.Icon : null;
            _icon.enabled = data != null;
        }

        public void SetEmpty()
        {
            Setup(null);
            UpdatePlayerSkill();
        }

        public void UpdatePlayerSkill()
        {
            // An empty slot is stored as "", the same value GetPlayerSkillKey gives for an index
            // outside 1 to 4.
            PlayerStatManagerData.Instance.SetPlayerBattleSkill(_index, _currentData != null ? _currentData.Key : "");
        }

        /// <summary>
        /// Shows the keyboard key that uses this slot's skill in battle.
        /// </summary>
        public void UpdateKeyInfo()
        {
            // The action must exist at _inputActionPath and have a binding in the Keyboard&Mouse
            // group for these lookups to succeed.
            var action = _inputActionAsset.FindAction(_inputActionPath);
            int index = action.GetBindingIndex(group: "Keyboard&Mouse");
            // DontOmitDevice adds the device name, giving text such as "Space [Keyboard]".
            _keyText.text = action.bindings[index].ToDisplayString(InputBinding.DisplayStringOptions.DontOmitDevice);
        }

        private string GetPlayerSkillKey()
        {
            var psm = PlayerStatManagerData.Instance;
            switch (_index)
            {
                case 1: return psm.BattleSkill_1;
                case 2: return psm.BattleSkill_2;
                case 3: return psm.BattleSkill_3;
                case 4: return psm.BattleSkill_4;
                // An _index outside 1 to 4 reads as an empty slot key.
                default: return "";
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            _clickEvent.Raise(this);
        }

        public void OnSubmit(BaseEventData eventData)
        {
            _clickEvent.Raise(this);
        }
    }
}
