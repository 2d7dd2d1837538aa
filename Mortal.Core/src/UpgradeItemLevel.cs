/*
 * One level of an upgrade item: the points it costs, the flag modifications it carries and a list
 * of talents.
 */
using NaughtyAttributes;
using System;
using UnityEngine;

namespace Mortal.Core
{
    [Serializable]
    public class UpgradeItemLevel
    {
        [SerializeField]
        [Label("升級點數")]
        [AllowNesting]
        private int _levelPoints;
        /// <summary>
        /// 此等級需要的升級點數
        /// </summary>
        public int LevelPoints => _levelPoints;

        [SerializeField]
        [Label("旗標")]
        private FlagModifyStat[] _flagModify;

        /// <summary>
        /// 設定等級時修改旗標數值
        /// </summary>
        public void ModifyFlag()
        {
            // Runs ModifyValue on every entry in array order; an empty array changes nothing.
            foreach (var item in _flagModify)
            {
                item.ModifyValue();
            }
        }

        [SerializeField]
        [Label("技能")]
        private PlayerTalentData[] _talents;
    }
}
