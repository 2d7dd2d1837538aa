/*
 * Item categories numbered 1–4, each with an English string key.
 */
using UnityEngine;
using OBB.Framework.Attributes;

namespace Mortal.Core
{
    public enum GameItemType
    {
        [StringValue("Book")] 書籍 = 1,
        [StringValue("Misc")] 雜物 = 2,
        [StringValue("Special")] 貴重品 = 3,
        [StringValue("Consume")] 消耗品 = 4,
    }
}
