/*
 * Exposes one float, DecrementRate, and no other members to effects implementing it.
 */
namespace Mortal.Battle
{
    public interface IDecrementEffect 
    {
        float DecrementRate { get; }
    }
}
