/*
 * Player stat asset that references one health asset and one mana asset.
 */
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
