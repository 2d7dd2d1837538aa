/*
 * Groups references to the player's maximum-health and maximum-mana assets, editable as public
 * fields.
 */
using Mortal.Battle;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    [CreateAssetMenu(menuName = "Mortal/Characters/PlayerStat")]
    public class PlayerStatData : ScriptableObject
    {
        public HealthData MaxHealth;
        public ManaData MaxMana;
    }
}
