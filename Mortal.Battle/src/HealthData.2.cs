/*
 * Asset storing a single health integer; SetHealth overwrites it with no clamping, and every
 * object sharing the asset sees the change.
 */
using UnityEngine;

namespace Mortal.Battle
{
    [CreateAssetMenu(menuName = "Mortal/Characters/Health")]
    public class HealthData : ScriptableObject
    {
        [SerializeField]
        private int _health;

        public int Health => _health;

        public void SetHealth(int health)
        {
            _health = health;
        }
    }
}
