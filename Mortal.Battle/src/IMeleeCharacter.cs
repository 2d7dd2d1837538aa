/*
 * Melee reach given as a radius plus an attack range angle, both floats.
 */
namespace Mortal.Battle
{
    public interface IMeleeCharacter
    {
        float AttackRadius { get; }
        float AttackRangeAngle { get; }
    }
}
