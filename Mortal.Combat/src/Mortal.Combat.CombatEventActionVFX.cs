/*
 * Plays the configured VFX item for the chosen side's controller by yielding the inherited
 * HandleVfxItem.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    /// <summary>
    /// B 觸發事件，播放特效
    /// </summary>
    [CreateAssetMenuAttribute(menuName = "Mortal/決鬥/事件/動作/特效", fileName = "VFX")]
    public class CombatEventActionVFX : CombatEventAction
    {
        [SerializeField, Label("角色")] private CombatCharacterType _character = CombatCharacterType.我方;
        [SerializeField, Label("特效")] private CombatVFXItem _vfxItem;

        public override IEnumerator Action(CombatManager combatManager)
        {
            var controller = combatManager.GetActionController(_character);
            yield return HandleVfxItem(controller, _vfxItem, combatManager);
        }
    }
}
