/*
 * Internal contract in which a weapon reports whether it can attack and exposes a Change call.
 */
namespace Mortal.Battle
{
    internal interface IAttackableWeapon
    {
        bool CanAttack { get; }
        void Change();
    }
}
