/*
 * Lowers the remaining count of one state effect, looked up by its key, on the chosen side, and
 * waits for the controller's coroutine to finish. The MinValue limit on the amount applies only in
 * the inspector.
 */
using System.Collections;
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/事件/動作/減少次數狀態", fileName = "ReduceEffectCount")]
    public class CombatEventActionReduceEffectCount : CombatEventAction
    {
        [SerializeField, Label("角色")] private CombatCharacterType _character = CombatCharacterType.我方;
        [SerializeField, Label("狀態物件")] private CombatStateEffectScriptable _effect;
        [SerializeField, Label("減少次數"), MinValue(1)] private int _amount = 1;

        public override IEnumerator Action(CombatManager combatManager)
        {
            CombatActionController controller = combatManager.GetActionController(_character);
            yield return controller.ReduceEffectCount(_effect.Key, _amount);
        }
    }
}
