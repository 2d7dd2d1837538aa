/*
 * Declares a single Attack call, with no arguments or result, for attacking characters.
 */
namespace Mortal.Battle
{
    public interface IAttackCharacter
    {
        void Attack();
    }
}
