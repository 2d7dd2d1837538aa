/*
 * Turns game events into floating messages. Every message passes through DisplayMessage, which
 * first hands the raw string to the accessibility runtime and then spawns a message prefab under
 * this panel and passes the string to its FloatingText. The other public methods only build
 * localized strings, for enemy team or people changes and for talent level changes, before calling
 * it. Signed numbers in those strings come from GetValueString.
 */
using LegendOfMortalAccessibilityMod;
using OBB.Framework;
using UnityEngine;

namespace Mortal.Core
{
    public class GameMessagePanel : MonoBehaviour
    {
        [SerializeField]
        private GameObject _messagePrefab;

        public void DisplayMessage(string message)
        {
            AccessibilityRuntime.NotifyGameMessage(message);
            // Passing false keeps the prefab's local layout relative to the panel instead of its
            // world position. The prefab must carry a FloatingText, whose Setup then positions and
            // animates it.
            var go = Instantiate(_messagePrefab, transform, false);
            FloatingText floatingText = go.GetComponent<FloatingText>();
            floatingText.Setup(message);
        }

        public void DisplayModifyEnemyTeamMessage(string id, int value)
        {
            string s = GetEnemyTeamModifyString(id, value);
            DisplayMessage(s);
        }

        public void DisplayModifyEnemyPeopleMessage(string id, int value)
        {
            string s = GetEnemyPeopleModifyString(id, value);
            DisplayMessage(s);
        }

        public void DisplayTalentMessage(string localeKey, int oldLevel, int addLevel, bool max)
        {
            var localeResolver = LocalizationManager.Instance;
            string t = localeResolver.LocaleResolver.GetString(localeKey);
            string message = "";
            // The checks run in a fixed order and the first match wins: new (from level zero, even
            // when max is set), removed (result at or below zero), max, then up or down with the
            // new level. Example: old 2, add 1, max false gives LevelUp with 3; old 3, add -3
            // gives Remove; old 2, add 0 shows nothing.
            int finalLevel = oldLevel + addLevel;
            if(oldLevel == 0 && finalLevel > 0)
            {
                message = string.Format(localeResolver.LocaleResolver.GetString("PlayerTalent/Format/New"), t);
                DisplayMessage(message);
                return;
            }

            if(finalLevel <= 0)
            {
                message = string.Format(localeResolver.LocaleResolver.GetString("PlayerTalent/Format/Remove"), t);
                DisplayMessage(message);
                return;
            }

            if(max)
            {
                message = string.Format(localeResolver.LocaleResolver.GetString("PlayerTalent/Format/LevelMax"), t);
                DisplayMessage(message);
                return;
            }

            if (finalLevel > oldLevel)
            {
                message = string.Format(localeResolver.LocaleResolver.GetString("PlayerTalent/Format/LevelUp"), t, finalLevel);
                DisplayMessage(message);
                return;
            }

            if (finalLevel < oldLevel)
            {
                message = string.Format(localeResolver.LocaleResolver.GetString("PlayerTalent/Format/LevelDown"), t, finalLevel);
                DisplayMessage(message);
                return;
            }
        }

        /// <summary>
        /// Builds the localized PlayerStat/name label followed by a space and the signed value.
        /// </summary>
        private string GetStatModifyString(string name, int value)
        {
            string vStr = GetValueString(value);
            var localeResolver = LocalizationManager.Instance;
            return localeResolver.LocaleResolver.GetString("PlayerStat/" + name) + " " + vStr;
        }

        /// <summary>
        /// Joins the localized team name, the localized team label and the signed value with
        /// spaces; the people variant below differs only in its label key.
        /// </summary>
        private string GetEnemyTeamModifyString(string id, int value)
        {
            string vStr = GetValueString(value);
            var localeResolver = LocalizationManager.Instance;
            string s = localeResolver.LocaleResolver.GetString("PlayerStat/team");
            return localeResolver.LocaleResolver.GetString("EnemyTeam/" + id) + " " + s + " " + vStr;
        }

        private string GetEnemyPeopleModifyString(string id, int value)
        {
            string vStr = GetValueString(value);
            var localeResolver = LocalizationManager.Instance;
            string s = localeResolver.LocaleResolver.GetString("PlayerStat/battle-people");
            return localeResolver.LocaleResolver.GetString("EnemyTeam/" + id) + " " + s + " " + vStr;
        }

        private string GetValueString(int value)
        {
            // Two-section custom format: positive values get a leading plus and negative values a
            // minus, so 5 becomes +5 and -3 becomes -3.
            return value.ToString("+#;-#");
        }
    }
}
