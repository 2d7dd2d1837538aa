/*
 * Compares either a player GameStat or a relationship value against a fixed number, chosen by the
 * check type. The ShowIf attributes hide in the inspector whichever reference the current check
 * type does not use.
 */
using System;
using UnityEngine;
using UnityRandom = UnityEngine.Random;
using NaughtyAttributes;

namespace Mortal.Core
{
    /// <summary>
    /// 玩家屬性對比結構
    /// </summary>
    [System.Serializable]
    public class GameStatCheckItem
    {
        /// <summary>
        /// Defaults to the player-stat case; any StatCheckType value other than 角色數值 takes the
        /// relationship branch in Check.
        /// </summary>
        [SerializeField]
        [Label("數值類型")]
        [AllowNesting]
        private StatCheckType _checkType = StatCheckType.角色數值;
        [SerializeField]
        [Label("玩家數值")]
        [ShowIf(nameof(IsPlayerStat))]
        [AllowNesting]
        private GameStat _stat;
        [SerializeField]
        [Label("好感度")]
        [ShowIf(nameof(IsRelationship))]
        [AllowNesting]
        private RelationshipStat _relationship;
        [SerializeField]
        [Label("比較方式")]
        [AllowNesting]
        private StatCompareType _compare;
        [SerializeField]
        [Label("比較數值")]
        [AllowNesting]
        private int _value;



        /// <summary>
        /// 是否為玩家數值
        /// </summary>
        bool IsPlayerStat => _checkType == StatCheckType.角色數值;
        /// <summary>
        /// 是否為角色好感度
        /// </summary>
        bool IsRelationship => _checkType == StatCheckType.好感度;



        /// <summary>
        /// 檢查
        /// </summary>
        public bool Check()
        {
            // Reads FinalValue for player stats and Value for relationships, then passes it as the
            // left operand to StatCompare; e.g. a stat at 40 with _value 30 compares 40 against
            // 30.
            return (_checkType == StatCheckType.角色數值 ? _stat.FinalValue : _relationship.Value).StatCompare(_value, _compare);
        }   
    }
}
