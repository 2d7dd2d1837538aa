/*
 * Passes when the chosen side's controller currently has the state effect identified by the
 * configured asset's Key.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    /// <summary>
    /// B 觸發事件，判斷是否擁有指定狀態
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/決鬥/事件/條件/狀態存在", fileName = "ExistEffectState")]
    public class CombatEventConditionEffectState : CombatEventCondition
    {
        [SerializeField, Label("角色")] private CombatCharacterType _character = CombatCharacterType.我方;
        [SerializeField, Label("狀態")] private CombatStateEffectScriptable _effectState;

        public override bool Check(CombatManager combatManager)
        {
            var controller = combatManager.GetActionController(_character);
            // _effectState must be assigned, because its Key is read without a null check.
            return controller.ExistEffect(_effectState.Key);
        }
    }
}
