/*
 * Serializable pairing of a battle skill type with its controller prefab; new inspector entries
 * default to DareDevil.
 */
using Mortal.Core;
using System;
using UnityEngine;

namespace Mortal.Battle
{
    [Serializable]
    public class BattleSkillItem
    {
        [SerializeField] private BattleSkillType _skillType = BattleSkillType.DareDevil;
        [SerializeField] private BattleSkillController _prefab;

        public BattleSkillType SkillType => _skillType;
        public BattleSkillController Prefab => _prefab;
    }
}
