/*
 * Exposes one read-only float, DecrementRate.
 */
namespace Mortal.Battle
{
    public interface IDecrementEffect
    {
        float DecrementRate { get; }
    }
}
