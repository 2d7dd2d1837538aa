/*
 * Plays the configured dialog items in list order, each as a nested coroutine, so an item starts
 * only after the previous one has finished.
 */
using System.Collections;
using NaughtyAttributes;
using System.Collections.Generic;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/事件/動作/對話", fileName = "Dialog")]
    public class CombatEventActionDialog : CombatEventAction
    {
        [SerializeField, Label("對話"), ReorderableList] private List<CombatDialogItem> _dialogs = new List<CombatDialogItem>();

        public override IEnumerator Action(CombatManager combatManager)
        {
            foreach (CombatDialogItem item in _dialogs)
            {
                yield return item.Action(combatManager);
            }
        }
    }
}
