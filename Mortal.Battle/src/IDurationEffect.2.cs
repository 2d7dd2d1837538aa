/*
 * Exposes one float, Duration, and no other members to effects implementing it.
 */
namespace Mortal.Battle
{
    public interface IDurationEffect
    {
        float Duration { get; }
    }
}
