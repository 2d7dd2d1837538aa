/*
 * Contract for a character that exposes a single parameterless Attack1 method.
 */
namespace Mortal.Battle
{
    public interface IAttackCharacter
    {
        void Attack1();
    }
}
