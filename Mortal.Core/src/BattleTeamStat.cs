/*
 * Asset describing one enemy faction through four GameStat sources, with a reset, a derived troop
 * count and a localization name key.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/戰役/陣營數值")]
    public class BattleTeamStat : ScriptableObject
    {
        [SerializeField, Label("編號")] private string _id = string.Empty;
        [SerializeField, Label("備註")] private string _desc = string.Empty;

        [Header("數值來源")]
        [SerializeField, Label("門派規模")] private GameStat _level;
        [SerializeField, Label("門派人數")] private GameStat _people;
        [SerializeField, Label("向心力")] private GameStat _team;

        [SerializeField, Label("門人預設血量")] private GameStat _defaultPeopleHealth;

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
        /// Scales headcount by cohesion taken as a percentage, rounds, then clamps to 20..100; e.g.
        /// People 80 and Team 50 give 40, People 30 and Team 50 give 15 which becomes 20, and
        /// People 200 and Team 90 give 180 which becomes 100.
        /// </summary>
        public int GetPeopleByTeam()
        {
            int min = 20;
            int max = 100;
            var m = _team.FinalValue / 100f;
            var result = Mathf.Clamp(Mathf.RoundToInt(_people.FinalValue * m), min, max);
            return result;
        }

        public string GetNameKey()
        {
            return "EnemyTeam/" + _id;
        }
    }
}
