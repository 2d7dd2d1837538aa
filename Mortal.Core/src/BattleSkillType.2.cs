/*
 * Declares a single member, 大師兄 as 1 with the brother1 string, matching CharacterType's 大師兄.
 */
using OBB.Framework.Attributes;

namespace Mortal.Core
{
    public enum BattleSkillType
    {
        [StringValue("brother1")]
        大師兄 = 1,
    }
}
