/*
 * Describes one battle skill as an asset: its cooldown, level, count, prefabs, icon, and whether
 * it can be used. Check decides usability by accepting an active skill outright and otherwise
 * falling back to an optional ConditionResultData. Setup, SetLevel, SetActive and ResetData change
 * the level and active state at run time. BattleSkillDataCollection calls Setup and ResetData
 * across all skills.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/戰役/技能資料")]
    public class BattleSkillData : ScriptableObject
    {
        [SerializeField] [Label("KEY")] private string _key = "";

        [SerializeField] [Label("冷卻時間")] private float _cooldownTime = 5.0f;

        [SerializeField] [Label("啟用狀態")] private bool _active = true;

        [SerializeField] [Label("檢查玩家控制")] private bool _checkControl = false;

        [SerializeField] [Label("等級")] [MinValue(1)] private int _level = 1;

        [SerializeField] [Label("數量")] private int _count = 1;

        [SerializeField] [Label("圖示")] [ShowAssetPreview] private Sprite _icon;

        [SerializeField] [Label("技能Prefab")] private GameObject _prefab;

        [SerializeField] [Label("Cut In Prefab")] private GameObject _cutInPrefab;

        [SerializeField] [Label("啟用UI")] private bool _enableCutInUI = false;

        [SerializeField] [Label("啟用條件")] private bool _condition = true;

        [SerializeField] [ShowIf("_condition")] private ConditionResultData _conditionData;

        public string Key => _key;

        public int Count => _count;

        public float CoolDownTime => _cooldownTime;

        public int Level => _level;

        public bool Active => _active;

        public bool CheckControl => _checkControl;

        public bool EnableCutIn => _enableCutInUI;

        public bool Condition => _condition;

        public Sprite Icon => _icon;

        public GameObject Prefab => _prefab;

        public GameObject CutInPrefab => _cutInPrefab;

        /// <summary>
        /// Returns the skill to level 1 and inactive, which differs from the inspector default of
        /// active.
        /// </summary>
        public void ResetData()
        {
            _level = 1;
            _active = false;
        }

        public void SetLevel(int level)
        {
            _level = level;
        }

        public void Setup(bool active, int level)
        {
            _active = active;
            _level = level;
        }

        public bool Check()
        {
            // Active wins first. An inactive skill with _condition off is never usable; otherwise
            // the result comes from the condition asset.
            if (_active)
            {
                return true;
            }

            if (!_condition)
            {
                return false;
            }

            // Each call here also raises the condition asset's run count, because Execute counts
            // every evaluation.
            return _conditionData.Execute();
        }

        public void SetActive(bool active)
        {
            _active = active;
        }

        public string GetNameKey()
        {
            // Both key builders prefix the skill key. For example, _key "Fire" gives
            // "BattleSkill/Name/Fire" and "BattleSkill/Desc/Fire".
            return $"BattleSkill/Name/{_key}";
        }

        public string GetDescKey()
        {
            return $"BattleSkill/Desc/{_key}";
        }
    }
}
