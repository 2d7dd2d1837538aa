/*
 * Event action that plays its dialog items in list order, yielding each item's coroutine so that,
 * when run as a Unity coroutine, one item finishes before the next starts.
 */
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/事件/動作/對話", fileName = "Dialog")]
    public class CombatEventActionDialog : CombatEventAction
    {
        [SerializeField, Label("對話"), ReorderableList]
        private List<CombatDialogItem> _dialogs = new List<CombatDialogItem>();

        public override IEnumerator Action(CombatManager combatManager)
        {
            // An empty list ends the action at once without yielding.
            foreach (var item in _dialogs)
            {
                yield return item.Action(combatManager);
            }
        }
    }
}
