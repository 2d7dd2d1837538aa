/*
 * Produces one integer from a source chosen by _checkType in the Inspector, such as a stat,
 * relationship, flag, constant, random roll, item count, game time, talent level, upgrade state,
 * book mastery or condition result. Only the field for the chosen type is read. GetValue is the
 * single entry point, with boolean sources mapped to 1 or 0.
 */
using System;
using OBB.Framework.Extensions;
using OBB.Framework.ScriptableEvent;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Mortal.Core
{
    [Serializable]
    public class StatValueReference
    {
        /// <summary>
        /// 數值比較類型
        /// </summary>
        public StatCheckType CheckType => _checkType;
        
        [SerializeField] private StatCheckType _checkType = StatCheckType.角色數值;

        /// <summary>
        /// 參數常數
        /// </summary>
        [SerializeField]
        private int _constant;

        /// <summary>
        /// 角色數值
        /// </summary>
        [SerializeField]
        private GameStat _stat;

        /// <summary>
        /// 角色關係數值
        /// </summary>
        [SerializeField]
        private RelationshipStat _relationship;

        /// <summary>
        /// 旗標數值
        /// </summary>
        [SerializeField]
        private FlagData _flag;

        /// <summary>
        /// 隨機值最小值
        /// </summary>
        [SerializeField]
        private int _randomMin;

        /// <summary>
        /// 隨機值最大值
        /// </summary>
        [SerializeField]
        private int _randomMax;

        /// <summary>
        /// 角色秘笈數值
        /// </summary>
        [SerializeField]
        private Book _book;

        /// <summary>
        /// 角色雜物資料
        /// </summary>
        [SerializeField]
        private Misc _misc;

        /// <summary>
        /// 角色貴重品資料
        /// </summary>
        [SerializeField]
        private SpecialItem _specialItem;

        /// <summary>
        /// 角色天分
        /// </summary>
        [SerializeField]
        private PlayerTalentData _talentData;

        /// <summary>
        /// 角色數值群組
        /// </summary>
        [SerializeField]
        private StatGroupVariable _statGroup;

        /// <summary>
        /// When set, flips the sign of the result, but only for the stat, relationship, flag and
        /// constant types; every other type ignores it.
        /// </summary>
        [SerializeField]
        private bool _negative;

        /// <summary>
        /// Read as game time converted to rounds for the 遊戲時間 type.
        /// </summary>
        [SerializeField]
        private GameTimeData _gameTime;
        /// <summary>
        /// 升級設施設定Data
        /// </summary>
        [SerializeField]
        private UpgradeItemData _upgradeItemData;

        /// <summary>
        /// 角色書籍選藏
        /// </summary>
        [SerializeField]
        private BookDataCollection _bookCollection;

        /// <summary>
        /// 風雲史
        /// </summary>
        [SerializeField]
        private LibraryItemData _libraryAchieve;

        /// <summary>
        /// Executed on each GetValue call for the 條件設定 type; true becomes 1 and false 0.
        /// </summary>
        [SerializeField]
        private ConditionResultData _condition;

        #region Public Method

        /// <summary>
        /// Returns 0 when _checkType matches no case, since result starts at 0. Each case reads
        /// only its own field, so the fields for other types are never touched.
        /// </summary>
        public int GetValue()
        {
            int result = 0;
            // Multiplier of −1 or 1; with _negative set and a constant of 5, the result is −5.
            int negative = _negative ? -1 : 1;
            switch (_checkType)
            {
                case StatCheckType.角色數值:
                    result = _stat.FinalValue * negative;
                    break;
                case StatCheckType.好感度:
                    result = _relationship.Value * negative;
                    break;
                case StatCheckType.旗標:
                    result = _flag.State * negative;
                    break;
                case StatCheckType.常數:
                    result = _constant * negative;
                    break;
                case StatCheckType.隨機值:
                    // Integer Random.Range excludes its maximum, so the +1 makes _randomMax
                    // possible: min 2 and max 5 give 2, 3, 4 or 5.
                    result = Random.Range(_randomMin, _randomMax + 1);
                    break;
                case StatCheckType.書籍:
                    result = _book.CurrentCount;
                    break;
                case StatCheckType.貴重品:
                    result = _specialItem.CurrentCount;
                    break;
                case StatCheckType.雜物:
                    result = _misc.CurrentCount;
                    break;
                case StatCheckType.數值群組:
                    result = _statGroup.GetResult();
                    break;
                case StatCheckType.遊戲時間:
                    result = _gameTime.GameTime.ConvertToRounds();
                    break;
                case StatCheckType.技能:
                    result = _talentData.Level;
                    break;
                case StatCheckType.秘笈等級:
                    // Same _book field as the 書籍 case, but reading its martial level instead of
                    // its count.
                    result = _book.CurrentMartialLevel;
                    break;
                case StatCheckType.已開發項目:
                    // Developed becomes 1, otherwise 0.
                    result = _upgradeItemData.AlreadyDevelop == true ? 1 : 0;
                    break;
                case StatCheckType.開發項目等級:
                    result = _upgradeItemData.CurrentLevel;
                    break;
                case StatCheckType.書籍精通:
                    // Same count that MartialStatReference reads for its book collection types.
                    result = _bookCollection.GetMaxLevelCount();
                    break;
                case StatCheckType.風雲史:
                    result = _libraryAchieve.Count;
                    break;
                case StatCheckType.條件設定:
                    result = _condition.Execute() ? 1 : 0;
                    break;
            }

            return result;
        }

        /// <summary>
        /// 取得該參數Key
        /// </summary>
        /// <returns>對應參數語系Key</returns>
        public string GetTextKey()
        {
            return "";
        }

        #endregion
    }
}
