/*
 * Exposes an item's ItemEffect entries through one read-only array property.
 */
namespace Mortal.Core
{
    public interface IEffectItem
    {
        ItemEffect[] Effects { get; }
    }
}
