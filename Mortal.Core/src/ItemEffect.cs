/*
 * Inspector-set pairing of a GameStatType with an integer amount, read through properties; the
 * class only describes the effect and never applies the amount to any stat itself.
 */
using System;
using UnityEngine;
using UnityRandom = UnityEngine.Random;
using NaughtyAttributes;

namespace Mortal.Core
{
    /// <summary>
    /// 物品效果
    /// </summary>
    [System.Serializable]
    public class ItemEffect
    {
        [SerializeField]
        [Label("數值類型")]
        [AllowNesting]
        private GameStatType _statType;
        [SerializeField]
        [Label("累加數值")]
        [AllowNesting]
        private int _value;



        /// <summary>
        /// 屬性類型
        /// </summary>
        public GameStatType StatType => _statType;

        /// <summary>
        /// 累加數值
        /// </summary>
        public int Value => _value;
    }
}
