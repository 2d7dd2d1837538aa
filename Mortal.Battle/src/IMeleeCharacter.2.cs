/*
 * Gives a melee character's reach as a radius and as an angle of its attack range.
 */
namespace Mortal.Battle
{
    public interface IMeleeCharacter
    {
        float AttackRadius { get; }
        float AttackRangeAngle { get; }
    }
}
