/*
 * Collects the BattleTeamStat assets and tracks which one is the current opposing team by Id.
 * GetCurrent resolves that Id through Get, which returns the first stat whose Id matches, or null.
 */
using System.Linq;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/戰役/陣營集合")]
    public class BattleTeamData : CollectionData<BattleTeamStat>
    {
        [SerializeField] [Label("目前敵陣")] private string _currentTeam = "";

        public string CurrentTeam => _currentTeam;

        [Button("排序")]
        private void Sort()
        {
            Resort();
        }

        /// <summary>
        /// Clears the current team and restores every team stat's four values to their defaults.
        /// </summary>
        public void Reset()
        {
            _currentTeam = "";

            foreach (var item in _list)
            {
                item.Reset();
            }
        }

        public void SetCurrentTeam(string id)
        {
            _currentTeam = id;
        }

        public BattleTeamStat GetCurrent()
        {
            return Get(_currentTeam);
        }

        public BattleTeamStat Get(string id)
        {
            return _list.FirstOrDefault(m => m.Id == id);
        }

        /// <summary>
        /// Each value goes through GameStat.SetValue, so it is clamped to that stat's min and max
        /// and fires that stat's change event.
        /// </summary>
        public void Set(string id, int level, int people, int team, int defaultHp)
        {
            BattleTeamStat team_stat = Get(id);
            team_stat.Level.SetValue(level);
            team_stat.People.SetValue(people);
            team_stat.Team.SetValue(team);
            team_stat.DefaultPeopleHealth.SetValue(defaultHp);
        }
    }
}
