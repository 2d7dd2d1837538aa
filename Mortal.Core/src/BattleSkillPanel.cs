/*
 * Lists the battle skills the player can equip and lets the four slot buttons hold them. Init
 * builds an info button for each skill that is already equipped or passes its own Check. The
 * player first picks a slot through UpdateCurrentSetSkill and then a skill through SetSkill. Both
 * calls release the slot's previous skill by marking its info button unused, and SetSkill also
 * empties any other slot that holds the new skill. DisplayInfo fills the title and description.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections.Generic;
using System;
using UnityEngine.SceneManagement;
using Mortal.Management;

namespace Mortal.Core
{
    public class BattleSkillPanel : MonoBehaviour
    {
        [SerializeField]
        private BattleSkillDataCollection _data;

        [SerializeField]
        private GameObject _emptyTextObj;

        [SerializeField]
        private GameObject _skillButtonPrefab;

        [SerializeField]
        private Transform _container;

        [SerializeField]
        private Text _titleText;

        [SerializeField]
        private Text _descText;

        [SerializeField]
        private SetSkillButton[] _setSkillButtons;

        /// <summary>
        /// Holds one entry per shown skill; SetSkill and UpdateCurrentSetSkill look buttons up here
        /// by key.
        /// </summary>
        private List<BattleSkillInfoButton> _infoButtonList = new List<BattleSkillInfoButton>();
        /// <summary>
        /// The slot chosen through UpdateCurrentSetSkill; SetSkill ignores calls until one is set.
        /// </summary>
        private SetSkillButton _currentSetSkillButton;

        #region Public Method

        private void Awake()
        {
            Init();
        }

        public void Init()
        {
            // Old buttons are destroyed and _infoButtonList is cleared, so calling Init again
            // rebuilds the list from scratch.
            _infoButtonList.Clear();
            foreach (Transform unit in _container.transform)
            {
                Destroy(unit.gameObject);
            }

            foreach (BattleSkillData item in _data.List)
            {
                // An equipped skill is listed even when its Check fails, so skills in the player's
                // slots stay visible.
                if (CheckPlayerDataUsed(item) || item.Check())
                {
                    BattleSkillInfoButton button = GameObject.Instantiate(_skillButtonPrefab, _container.transform, false).GetComponent<BattleSkillInfoButton>();
                    bool used = CheckPlayerDataUsed(item);
                    button.Setup(item, used);
                    button.UpdateStatus();
                    _infoButtonList.Add(button);
                }
            }

            if (_infoButtonList.Count == 0)
            {
                _emptyTextObj.SetActive(true);
            }
            else
            {
                _emptyTextObj.SetActive(false);
            }

            _titleText.text = "";
            _descText.text = "";
        }

        /// <summary>
        /// Selecting a slot clears it at once: its old skill's info button becomes unused and the
        /// slot is emptied before a new skill is picked.
        /// </summary>
        public void UpdateCurrentSetSkill(SetSkillButton button)
        {
            if (button.Data != null)
            {
                string previousKey = button.Data.Key;
                BattleSkillInfoButton currentButton = _infoButtonList.FirstOrDefault(x => x.Key == previousKey);
                currentButton.SetUsed(false);
                currentButton.UpdateStatus();
            }

            // The chosen slot is kept so the next SetSkill call targets it.
            _currentSetSkillButton = button;
            _currentSetSkillButton.SetEmpty();
        }

        public void SetSkill(BattleSkillInfoButton button)
        {
            if (_currentSetSkillButton == null)
            {
                return;
            }

            if (_currentSetSkillButton.Data != null)
            {
                string previousKey = _currentSetSkillButton.Data.Key;
                BattleSkillInfoButton currentButton = _infoButtonList.FirstOrDefault(x => x.Key == previousKey);
                currentButton.SetUsed(false);
                currentButton.UpdateStatus();
            }

            // UpdatePlayerSkill runs after Setup, so the slot button already holds the new skill's
            // data when it is called.
            _currentSetSkillButton.Setup(button.Data);
            _currentSetSkillButton.UpdatePlayerSkill();

            button.SetUsed(true);
            button.UpdateStatus();

            // Keeps each skill in a single slot. For example, if slot 0 holds skill A and A is now
            // set into slot 2, slot 0 is emptied; the Index check spares the slot that was just
            // filled.
            foreach (SetSkillButton skillButton in _setSkillButtons)
            {
                if (skillButton.Data != null &&
                    skillButton.Data.Key == _currentSetSkillButton.Data.Key &&
                    skillButton.Index != _currentSetSkillButton.Index)
                {
                    skillButton.SetEmpty();
                }
            }
        }

        /// <summary>
        /// A null skill clears both texts; otherwise the localized name goes through the
        /// BattleSkill name format.
        /// </summary>
        public void DisplayInfo(BattleSkillData data)
        {
            // 空
            if (data == null)
            {
                _titleText.text = "";
                _descText.text = "";
                return;
            }

            LocalizationManager lm = LocalizationManager.Instance;
            string nameFormat = lm.LocaleResolver.GetString("BattleSkill/Format/Name");
            string nameText = lm.LocaleResolver.GetString(data.GetNameKey());
            string descText = lm.LocaleResolver.GetString(data.GetDescKey());
            string title = string.Format(nameFormat, nameText);
            _titleText.text = title;
            _descText.text = descText;
        }

        /// <summary>
        /// Compares the key with the player's four equipped skill keys in order and returns true on
        /// the first match.
        /// </summary>
        private bool CheckPlayerDataUsed(BattleSkillData data)
        {
            PlayerStatManagerData psm = PlayerStatManagerData.Instance;
            if (data.Key == psm.BattleSkill_1)
            {
                return true;
            }

            if (data.Key == psm.BattleSkill_2)
            {
                return true;
            }

            if (data.Key == psm.BattleSkill_3)
            {
                return true;
            }

            if (data.Key == psm.BattleSkill_4)
            {
                return true;
            }

            return false;
        }
        
        #endregion
    }
}
