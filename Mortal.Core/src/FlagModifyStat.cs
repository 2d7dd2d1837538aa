/*
 * Inspector-set flag and value; ModifyValue writes the value into the flag's State.
 */
using System;
using UnityEngine;
using UnityRandom = UnityEngine.Random;

namespace Mortal.Core
{
    /// <summary>
    /// 遊戲旗標修改結構
    /// </summary>
    [Serializable]
    public class FlagModifyStat
    {
        [SerializeField]
        private FlagData _data;
        [SerializeField]
        private int _value;



        /// <summary>
        /// 修改數值
        /// </summary>
        public void ModifyValue()
        {
            // Assignment rather than addition, so calling it repeatedly leaves the same State.
            _data.State = _value;
        }
    }
}
