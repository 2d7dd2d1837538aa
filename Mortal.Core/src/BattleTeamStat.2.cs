/*
 * Groups four GameStat references that describe one team, plus an Id used for lookup and key
 * building. Reset restores all four to their defaults.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/戰役/陣營數值")]
    public class BattleTeamStat : ScriptableObject
    {
        [SerializeField] [Label("編號")] private string _id = string.Empty;

        [SerializeField] [Label("備註")] private string _desc = string.Empty;

        [Header("數值來源")]
        [SerializeField] [Label("門派規模")] private GameStat _level;

        [SerializeField] [Label("門派人數")] private GameStat _people;

        [SerializeField] [Label("向心力")] private GameStat _team;

        [SerializeField] [Label("門人預設血量")] private GameStat _defaultPeopleHealth;

        public string Id => _id;

        public GameStat Level => _level;

        public GameStat People => _people;

        public GameStat Team => _team;

        public GameStat DefaultPeopleHealth => _defaultPeopleHealth;

        public void Reset()
        {
            _level.Reset();
            _people.Reset();
            _team.Reset();
            _defaultPeopleHealth.Reset();
        }

        /// <summary>
        /// Scales the people count by the team value, read as a percentage, and keeps the result
        /// between 20 and 100.
        /// </summary>
        public int GetPeopleByTeam()
        {
            int min = 20;
            int max = 100;

            float result = (float)_team.FinalValue / 100;
            // Example: people 80 and team 50 give 80 * 0.5 = 40. People 30 and team 50 give 15,
            // which the clamp raises to 20.
            int people = Mathf.RoundToInt(_people.FinalValue * result);

            return Mathf.Clamp(people, min, max);
        }

        public string GetNameKey()
        {
            return $"EnemyTeam/{_id}";
        }
    }
}
