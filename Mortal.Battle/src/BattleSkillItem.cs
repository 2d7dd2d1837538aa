using System;
using Mortal.Core;
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// 戰鬥技能配置項目
    /// </summary>
    [Serializable]
    public class BattleSkillItem
    {
        /// <summary>
        /// Pairs a skill slot type with its controller prefab. The slot type defaults to 大師兄.
        /// </summary>
        [SerializeField]
        private BattleSkillType _skillType = BattleSkillType.大師兄;
        public BattleSkillType SkillType => _skillType;

        [SerializeField]
        private BattleSkillController _prefab;
        public BattleSkillController Prefab => _prefab;
    }
}
