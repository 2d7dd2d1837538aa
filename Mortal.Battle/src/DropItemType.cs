/*
 * Kinds of dropped item. Numbering starts at 1, so the default value 0 matches no member.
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
