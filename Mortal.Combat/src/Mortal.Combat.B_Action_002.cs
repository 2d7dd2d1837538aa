/*
 * Makes the source invincible while the effect lasts. Init adds a modifier of 1 to InvincibleCount
 * under this effect's key, and Remove removes that key again.
 */
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using Mortal.Core;

namespace Mortal.Combat
{
    /// <summary> 自身無敵，Param(null) 
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/行動/自身無敵", fileName = "B_Action_002")]
    public class B_Action_002 : CombatStateEffectUnitScriptable
    {

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            var key = param.Effect.Key;
            // Remove later passes the same Key to RemoveModify, so both calls must read it from
            // param.Effect.
            param.Source.Stat.InvincibleCount.AddModify(key, 1);
            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            var key = param.Effect.Key;
            param.Source.Stat.InvincibleCount.RemoveModify(key);
            yield return null;
        }
    }
}
