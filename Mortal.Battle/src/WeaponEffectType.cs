/*
 * Weapon effect kinds, with None as 0 and four effects numbered 1 to 4.
 */
namespace Mortal.Battle
{
    public enum WeaponEffectType
    {
        None = 0,
        Poison = 1,
        Paralysis = 2,
        Chaos = 3,
        Weak = 4
    }
}
