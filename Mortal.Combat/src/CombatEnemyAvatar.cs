/*
 * Holds the four addressable keys for an enemy's normal, attack, hurt and defence portrait
 * sprites.
 */
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/敵人立繪")]
    public class CombatEnemyAvatar : ScriptableObject
    {
        public string NormalKey;
        public string AttackKey;
        public string HurtKey;
        public string DefenceKey;
    }
}
