/*
 * Sets the CrazyMode of the chosen side's stat block to the configured value, then waits one frame
 * so the caller resumes on the next frame.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/事件/動作/自動模式", fileName = "CrazyMode")]
    public class CombatEventActionCrazyMode : CombatEventAction
    {
        [SerializeField, Label("角色")] private CombatCharacterType _character = CombatCharacterType.我方;
        [SerializeField, Label("類型")] private CombatCrazyMode _mode;

        public override IEnumerator Action(CombatManager combatManager)
        {
            combatManager.GetActionController(_character).Stat.CrazyMode = _mode;
            yield return null;
        }
    }
}
