/*
 * Holds one health integer that SetHealth overwrites directly with no clamping, so readers see the
 * last written value.
 */
using UnityEngine;

namespace Mortal.Battle
{
    [CreateAssetMenu(menuName = "Mortal/Characters/Health")]
    public class HealthData : ScriptableObject
    {
        public int Health { get { return _health; } }

        [SerializeField] private int _health = default;

        public void SetHealth(int health)
        {
            _health = health;
        }
    }
}
