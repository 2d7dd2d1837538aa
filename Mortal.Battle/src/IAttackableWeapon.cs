/*
 * Internal weapon contract with a CanAttack flag and a parameterless Change method.
 */
namespace Mortal.Battle
{
    internal interface IAttackableWeapon
    {
        bool CanAttack { get; }
        void Change();
    }
}
