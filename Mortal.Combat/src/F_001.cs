/*
 * Increments the state of the referenced FlagData each time an effect using this unit is
 * initialised; the change is made on that shared object, not on a combatant.
 */
using System.Collections;
using Mortal.Core;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(
    menuName = "Mortal/決鬥/狀態效果/旗標/旗標累加",
    fileName = "F_001")]
    public class F_001 : CombatStateEffectUnitScriptable
    {
        [SerializeField]
        private FlagData _flagData;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            _flagData.State++;
            yield return null;
        }
    }
}
