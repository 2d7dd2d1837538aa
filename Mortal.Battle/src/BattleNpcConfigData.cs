/*
 * Holds an NPC team's stat block and its health asset; Setup writes the team's default per-person
 * health final value into that health asset.
 */
using NaughtyAttributes;
using Mortal.Core;
using UnityEngine;

namespace Mortal.Battle
{
    [CreateAssetMenu(menuName = "Mortal/Battle/NpcConfig", fileName = "NpcConfig")]
    public class BattleNpcConfigData : ScriptableObject
    {
        public BattleTeamStat TeamStat { get { return _teamStat; } }

        [SerializeField] private BattleTeamStat _teamStat;
        [SerializeField] private HealthData _hpData;

        public void Setup()
        {
            _hpData.SetHealth(_teamStat.DefaultPeopleHealth.FinalValue);
        }
    }
}
