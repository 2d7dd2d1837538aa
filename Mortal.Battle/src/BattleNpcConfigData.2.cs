/*
 * Npc battle config that pairs team stats with a health asset; Setup copies the team's default
 * people health final value into that health asset.
 */
using Mortal.Core;
using UnityEngine;

namespace Mortal.Battle
{
    [CreateAssetMenu(menuName = "Mortal/Battle/NpcConfig", fileName = "NpcConfig")]
    public class BattleNpcConfigData : ScriptableObject
    {
        [SerializeField]
        private BattleTeamStat _teamStat;

        public BattleTeamStat TeamStat => _teamStat;

        [SerializeField]
        private HealthData _hpData;

        /// <summary>
        /// HealthData is an asset, so every object that references the same asset sees the value
        /// written here.
        /// </summary>
        public void Setup()
        {
            _hpData.SetHealth(_teamStat.DefaultPeopleHealth.FinalValue);
        }
    }
}
