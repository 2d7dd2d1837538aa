/*
 * Npc stat asset that references one health asset and one fire rate asset.
 */
using UnityEngine;

namespace Mortal.Battle
{
    [CreateAssetMenu(menuName = "Mortal/Characters/NpcStat")]
    public class NpcStatData : ScriptableObject
    {
        public HealthData MaxHealth;

        public FireRate FireRate;
    }

}
