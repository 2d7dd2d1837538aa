/*
 * A ScriptableObject asset that describes one player talent: its id, skill flags, cast priority,
 * maximum level and lower-level talents, plus a current level that changes at run time. Setup
 * writes the level directly, AddLevel shifts it and clamps it to 0.._maxLevel, and Reset sets it
 * back to zero. Localisation keys for the talent's name and description are built from the id.
 */
namespace Mortal.Core
{
    using NaughtyAttributes;


    using UnityEngine;

    [CreateAssetMenu(menuName = "Mortal/天賦/資料", fileName = "PlayerTalent")]
    public class PlayerTalentData : ScriptableObject, IGameStat
    {
        public string Id => _id;

        public int Level => _level;

        public bool DisplayLevel => _displayLevel;

        public bool CombatSkill => _combatSkill;

        public string CombatSkillKey => _combatSkillKey;

        public bool BattleSkill => _battleSkill;

        public int Priority => _priority;

        public PlayerTalentData[] LowLevelTalent => _lowLevelTalent;

        [SerializeField]
        private string _id = "";

        [SerializeField]
        [Label("決鬥技能")]
        private bool _combatSkill;

        [SerializeField]
        [Label("技能ID")]
        private string _combatSkillKey = "";

        [SerializeField]
        [Label("戰役技能")]
        private bool _battleSkill;

        [SerializeField]
        [Label("顯示等級")]
        private bool _displayLevel = true;

        [SerializeField]
        [Label("最高等級")]
        [Min(1)]
        private int _maxLevel = 1;

        [SerializeField]
        [MinValue(0)]
        private int _level;

        [SerializeField]
        [Label("施放優先度")]
        private int _priority;

        [SerializeField]
        [Label("下位技能")]
        private PlayerTalentData[] _lowLevelTalent;

        public void Reset()
        {
            _level = 0;
        }

        public void Setup(int level)
        {
            _level = level;
        }

        public bool IsMaxLevel()
        {
            // This is an equality test, and Setup does not clamp, so a level set above _maxLevel
            // through Setup reports false here.
            return _level == _maxLevel;
        }

        public void AddLevel(int level)
        {
            _level = _level + level;
            // AddLevel clamps after adding, and a negative argument lowers the level. For example,
            // with max 3, level 2 plus 5 becomes 7 and is clamped to 3, while level 2 plus -4
            // becomes -2 and is clamped to 0.
            _level = Mathf.Clamp(_level, 0, _maxLevel);
        }

        public bool HasLowLevelTalent()
        {
            // A null array and an empty array both count as having no lower-level talent.
            return _lowLevelTalent != null && _lowLevelTalent.Length > 0;
        }

        public string GetIdKey()
        {
            // The key is a fixed prefix plus the id, so id "A" gives "PlayerTalent/Name/A".
            return "PlayerTalent/Name/" + _id;
        }

        public string GetDescKey()
        {
            return "PlayerTalent/Desc/" + _id;
        }
    }
}
