/*
 * Actions for Special_404_NpcActionType, numbered 0, 1 and 2 implicitly.
 */
namespace Mortal.Battle
{
    public enum Special_404_NpcActionType
    {
        Melee,
        Shoot,
        Buff
    }
}
