/*
 * Holds a damage amount and whether it was a critical hit.
 */
namespace Mortal.Battle
{
    public class WeaponDamageResult
    {
        public int Damage { get; set; }
        public bool IsCriticalHit { get; set; }
    }
}
