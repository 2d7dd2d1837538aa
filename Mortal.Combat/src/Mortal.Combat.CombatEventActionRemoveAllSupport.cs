/*
 * Strips all support effects from the chosen side. With no supports it exits at once, with no VFX
 * and no log line. Otherwise it can play one VFX first. For each support it can punch the
 * support's UI icon and then removes the support by key. After all removals it writes one game-log
 * line.
 */
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    /// <summary>
    /// B 觸發事件，移除所有支援
    /// </summary>
    [CreateAssetMenuAttribute(menuName = "Mortal/決鬥/事件/動作/移除所有支援", fileName = "RemoveAllSupport")]
    public class CombatEventActionRemoveAllSupport : CombatEventAction
    {
        [SerializeField, Label("角色")]
        private CombatCharacterType _character = CombatCharacterType.敵方;

        [SerializeField, Label("使用特效")]
        private bool _useVFX;

        [ShowIf(nameof(_useVFX))]
        [SerializeField, Label("特效")]
        private CombatVFXItem _vfxItem;

        [SerializeField, Label("移除前晃動支援圖示")]
        private bool _punchSupportUI = true;

        public override IEnumerator Action(CombatManager combatManager)
        {
            var controller = combatManager.GetActionController(_character);
            var supports = controller.GetSupportEffectList();
            // The empty check comes before the VFX, so nothing plays when there is nothing to
            // remove.
            if (supports.Count == 0) yield break;
            if (_useVFX)
            {
                yield return HandleVfxItem(controller, _vfxItem, combatManager);
            }

            foreach (var support in supports)
            {
                // Supports without a UI skip the punch but are still removed.
                if (_punchSupportUI && support.UI != null)
                {
                    yield return support.UI.Punch();
                }
                yield return controller.InstantlyRemoveEffectByKey(support.Key, true);
            }
            
            // The log line is written once, after every support has been removed.
            combatManager.AddGameLog(controller.CharacterName + "的支援全部被移除");
        }
    }
}
