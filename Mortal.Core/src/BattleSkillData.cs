/*
 * Asset holding one battle skill's tuning, visuals and activation state, with methods that change
 * that state at run time. Check decides whether the skill is usable: an active skill always
 * passes, and an inactive one with its condition enabled defers to a ConditionResultData asset.
 * The Name and Desc methods build localization keys from the skill's Key.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/戰役/技能資料")]
    public class BattleSkillData : ScriptableObject
    {
        [SerializeField, Label("KEY")] private string _key = "";
        public string Key => _key;

        [SerializeField, Label("冷卻時間")] private float _cooldownTime = 5f;
        [SerializeField, Label("啟用狀態")] private bool _active = true;
        /// <summary>
        /// MinValue constrains only the inspector; SetLevel and Setup store whatever value they are
        /// given.
        /// </summary>
        [SerializeField, Label("等級"), MinValue(1)] private int _level = 1;
        [SerializeField, Label("數量")] private int _count = 1;

        [SerializeField, Label("檢查玩家控制")] private bool _checkControl;

        /// <summary>
        /// When false, an inactive skill fails Check without consulting _conditionData; it also
        /// hides that field in the inspector.
        /// </summary>
        [SerializeField, Label("啟用條件")] private bool _condition = true;
        public int Count => _count;
        public float CoolDownTime => _cooldownTime;
        public int Level => _level;
        public bool Active => _active;
        public bool CheckControl => _checkControl;

        [SerializeField, Label("圖示"), ShowAssetPreview(64, 64)] private Sprite _icon;
        [SerializeField, Label("技能Prefab")] private GameObject _prefab;
        [SerializeField, Label("Cut In Prefab")] private GameObject _cutInPrefab;
        [SerializeField, Label("啟用UI")] private bool _enableCutInUI;

        [SerializeField, ShowIf("_condition")] private ConditionResultData _conditionData;

        public bool EnableCutIn => _enableCutInUI;
        public bool Condition => _condition;
        public Sprite Icon => _icon;
        public GameObject Prefab => _prefab;
        public GameObject CutInPrefab => _cutInPrefab;


        /// <summary>
        /// Unlike the serialized default, where active is true, a reset leaves the skill inactive
        /// at level 1.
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
            
            if (_active)
            {
                return true;
            }
            
            if (_condition == false)
            {
                return false;
            }            

            // Each call here also increments the condition asset's evaluation counter.
            return _conditionData.Execute();
        }

        public void SetActive(bool active)
        {
            _active = active;
        }

        public string GetNameKey()
        {
            // For example, a Key of X yields BattleSkill/Name/X.
            return "BattleSkill/Name/" + _key;
        }

        public string GetDescKey()
        {
            return "BattleSkill/Desc/" + _key;
        }

    }
}
