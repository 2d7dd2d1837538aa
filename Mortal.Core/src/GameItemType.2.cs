/*
 * Sorts items into four kinds, each tagged with a StringValue name, numbered 1 to 4 with nothing
 * at 0.
 */
using OBB.Framework.Attributes;

namespace Mortal.Core
{
    /// <summary>
    /// 道具類別
    /// </summary>
    public enum GameItemType
    {
        [StringValue("Book")]
        書籍 = 1,
        [StringValue("Misc")]
        雜物 = 2,
        [StringValue("Special")]
        貴重品 = 3,
        [StringValue("Consume")]
        消耗品 = 4,
    }
}
