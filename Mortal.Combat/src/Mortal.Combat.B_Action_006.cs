/*
 * Gives the source extra dice while the effect lasts. Init adds _addDice to both the Attack and
 * Weapon dice counts, and Remove subtracts the same amount from each.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;
using Mortal.Core;

namespace Mortal.Combat
{
    /// <summary>
    /// 增加骰子數量強化效果
    /// </summary>
    [CreateAssetMenuAttribute(menuName = "Mortal/決鬥/狀態效果/攻擊/爆擊骰子", fileName = "B_Action_006")]
    public class B_Action_006 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("增加骰子數"), MinValue(1), MaxValue(100)]
        private int _addDice = 1;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            var controller = param.Source;
            controller.Stat.AddDice.Attack += _addDice;
            controller.Stat.AddDice.Weapon += _addDice;
            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            var controller = param.Source;
            // Subtracting rather than zeroing leaves other effects' additions in place. This only
            // balances out if _addDice is the same value Init added.
            controller.Stat.AddDice.Attack -= _addDice;
            controller.Stat.AddDice.Weapon -= _addDice;
            yield return null;
        }
    }
}
