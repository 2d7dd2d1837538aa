/*
 * Enumerates three drop item kinds, numbered from one, so zero matches no member.
 */
namespace Mortal.Battle
{
    public enum DropItemType
    {
        銀兩 = 1,
        補體力 = 2,
        補內力 = 3
    }
}
