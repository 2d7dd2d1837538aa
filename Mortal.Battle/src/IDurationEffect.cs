/*
 * Exposes one read-only float Duration for effects that last over time.
 */
namespace Mortal.Battle
{
    public interface IDurationEffect
    {
        float Duration { get; }
    }
}
