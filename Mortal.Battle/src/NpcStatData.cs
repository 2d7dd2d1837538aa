/*
 * Groups references to an NPC's maximum-health asset and fire-rate asset, assigned in the editor.
 */
using Mortal.Battle;
using NaughtyAttributes;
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
