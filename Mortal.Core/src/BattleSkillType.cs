/*
 * Battle skill ids; 大師兄 reuses CharacterType.大師兄's value and "brother1" key.
 */
using UnityEngine;
using OBB.Framework.Attributes;

namespace Mortal.Core
{
    public enum BattleSkillType
    {
        [StringValue("brother1")] 大師兄 = CharacterType.大師兄,
    }
}
