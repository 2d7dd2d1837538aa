/*
 * Holds the faction stat assets and remembers which one is the current enemy by id. GetCurrent and
 * Set both find a stat through the same first-match Id lookup.
 */
using System.Linq;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/戰役/陣營集合")]
    public class BattleTeamData : CollectionData<BattleTeamStat>
    {
        [SerializeField, Label("目前敵陣")] private string _currentTeam = "";
        public string CurrentTeam => _currentTeam;

        [Button("排序")]
        void Sort()
        {
            Resort();
        }

        /// <summary>
        /// Clears the current team id and resets the values of every member stat.
        /// </summary>
        public void Reset()
        {
            _currentTeam = "";
            foreach (var m in _list)
            {
                m.Reset();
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
            // Returns null when no stat has that Id.
            return _list.FirstOrDefault(m => m.Id == id);
        }

        /// <summary>
        /// Writes all four source values of the matched stat through GameStat.SetValue.
        /// </summary>
        public void Set(string id, int level, int people, int team, int defaultHp)
        {
            var stat = Get(id);
            stat.Level.SetValue(level);
            stat.People.SetValue(people);
            stat.Team.SetValue(team);
            stat.DefaultPeopleHealth.SetValue(defaultHp);
        }
    }
}
