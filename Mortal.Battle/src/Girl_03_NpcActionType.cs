/*
 * Actions for Girl_03_NpcActionType, with implicit values 0, 1 and 2.
 */
namespace Mortal.Battle
{
    public enum Girl_03_NpcActionType
    {
        MoveAttack,
        Kick,
        Jump
    }
}
