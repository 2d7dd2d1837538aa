/*
 * Spawns a floating text under this transform for each message, after first passing the message to
 * NotifyGameMessage. The other methods build localized strings for enemy-team, enemy-people and
 * talent changes and route them through DisplayMessage.
 */
using UnityEngine;

namespace Mortal.Core
{
    public class GameMessagePanel : MonoBehaviour
    {
        [SerializeField]
        private GameObject _messagePrefab;

        public void DisplayMessage(string message)
        {
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.NotifyGameMessage(message);
            // The prefab must carry a FloatingText component, whose Setup starts the motion.
            GameObject newPrefab = Instantiate(_messagePrefab, transform, false);
            FloatingText floatingText = newPrefab.GetComponent<FloatingText>();
            floatingText.Setup(message);
        }

        public void DisplayModifyEnemyTeamMessage(string id, int value)
        {
            string text = GetEnemyTeamModifyString(id, value);
            DisplayMessage(text);
        }

        public void DisplayModifyEnemyPeopleMessage(string id, int value)
        {
            string text = GetEnemyPeopleModifyString(id, value);
            DisplayMessage(text);
        }

        public void DisplayTalentMessage(string localeKey, int oldLevel, int addLevel, bool max)
        {
            LocalizationManager locale = LocalizationManager.Instance;
            string nameText = locale.LocaleResolver.GetString(localeKey);
            string message = "";
            int newLevel = oldLevel + addLevel;

            // The branches are tried in order, and at most one message is shown. Examples: 0 plus
            // 1 shows New; 2 plus -2 shows Remove; 3 plus 1 with max set shows LevelMax ahead of
            // the level-up branch; 3 plus 0 with max false matches nothing and shows no message.
            if (oldLevel == 0 && newLevel > 0)
            {
                message = string.Format(locale.LocaleResolver.GetString("PlayerTalent/Format/New"), nameText);
                DisplayMessage(message);
            }
            else if (newLevel <= 0)
            {
                message = string.Format(locale.LocaleResolver.GetString("PlayerTalent/Format/Remove"), nameText);
                DisplayMessage(message);
            }
            else if (max)
            {
                message = string.Format(locale.LocaleResolver.GetString("PlayerTalent/Format/LevelMax"), nameText);
                DisplayMessage(message);
            }
            else if (newLevel > oldLevel)
            {
                message = string.Format(locale.LocaleResolver.GetString("PlayerTalent/Format/LevelUp"), nameText, newLevel);
                DisplayMessage(message);
            }
            else if (newLevel < oldLevel)
            {
                message = string.Format(locale.LocaleResolver.GetString("PlayerTalent/Format/LevelDown"), nameText, newLevel);
                DisplayMessage(message);
            }
        }

        /// <summary>
        /// Builds the localized "PlayerStat/" name followed by a space and the signed value.
        /// </summary>
        private string GetStatModifyString(string name, int value)
        {
            string statValueString = GetValueString(value);
            return LocalizationManager.Instance.LocaleResolver.GetString("PlayerStat/" + name) + " " + statValueString;
        }

        /// <summary>
        /// The result is the localized enemy name, the team word and the signed value, separated by
        /// spaces.
        /// </summary>
        private string GetEnemyTeamModifyString(string id, int value)
        {
            string valueString = GetValueString(value);
            string teamString = LocalizationManager.Instance.LocaleResolver.GetString("PlayerStat/team");
            return LocalizationManager.Instance.LocaleResolver.GetString("EnemyTeam/" + id) + " " + teamString + " " + valueString;
        }

        private string GetEnemyPeopleModifyString(string id, int value)
        {
            string valueString = GetValueString(value);
            string peopleString = LocalizationManager.Instance.LocaleResolver.GetString("PlayerStat/battle-people");
            return LocalizationManager.Instance.LocaleResolver.GetString("EnemyTeam/" + id) + " " + peopleString + " " + valueString;
        }

        /// <summary>
        /// The first section covers positive values and zero, the second negative values: 5 gives
        /// "+5", -3 gives "-3", and 0 gives "+" because # drops a lone zero.
        /// </summary>
        private string GetValueString(int value)
        {
            return value.ToString("+#;-#");
        }
    }
}
