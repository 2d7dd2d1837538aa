/*
 * Runs a different list of actions depending on how many times this asset has been triggered for a
 * given CombatManager. Action increments that manager's counter, and GetItem maps the count to an
 * item, applying the overflow rule once the count passes the highest configured Count. The chosen
 * item's actions then run one after another as nested coroutines.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/事件/動作/依次數執行動作", fileName = "CountAction")]
    /// <summary>
    /// 依執行次數執行對應的動作組。次數以 CombatManager 為單位分別計數。
    /// </summary>
    public class CombatEventActionCount : CombatEventAction
    {
        /// <summary>
        /// 次數超過設定的最大次數之後的行為。
        /// </summary>
        private enum OverflowMode
        {
            不執行 = 0,
            重複最後一組 = 1,
            循環 = 2,
        }

        [System.Serializable]
        private class CountActionItem
        {
            [Label("第幾次"), MinValue(1)]
            public int Count = 1;

            [Label("動作")]
            public System.Collections.Generic.List<CombatEventAction> Actions = new System.Collections.Generic.List<CombatEventAction>();
        }

        [SerializeField, Label("次數動作")]
        private System.Collections.Generic.List<CountActionItem> _items = new System.Collections.Generic.List<CountActionItem>();

        [SerializeField, Label("超過最大次數後"), Tooltip("次數超過設定的最大次數之後\n不執行：不再執行任何動作\n重複最後一組：之後每次都執行最大次數那一組\n循環：從第 1 次重新開始對應")]
        private OverflowMode _overflow;

        // ConditionalWeakTable 的 value 須為 class，故以 StrongBox 包裝計數
        private readonly ConditionalWeakTable<CombatManager, StrongBox<int>> _counters = new ConditionalWeakTable<CombatManager, StrongBox<int>>();

        public override IEnumerator Action(CombatManager combatManager)
        {
            // One counter per CombatManager, created at 0 on first use. The table holds its keys
            // weakly and the field is not serialized, so counts live only in memory while the
            // manager is referenced.
            var counter = _counters.GetValue(combatManager, _ => new StrongBox<int>(0));
            // The counter is incremented before the lookup, so the first trigger looks for Count
            // 1.
            counter.Value++;

            CombatEventActionCount.CountActionItem item = GetItem(counter.Value);
            if (item == null) yield break;
            if (item.Actions == null) yield break;

            // Yielding each nested enumerator makes the next action wait until the previous one
            // finishes; null entries are skipped.
            foreach (CombatEventAction action in item.Actions)
            {
                if (action != null)
                    yield return action.Action(combatManager);
            }
        }

        private CombatEventActionCount.CountActionItem GetItem(int count)
        {
            if (_items == null || _items.Count == 0) return null;

            // max ends as the largest Count among non-null items, and last is the first item in
            // list order that reaches it.
            int max = 0;
            CombatEventActionCount.CountActionItem last = null;
            foreach (CombatEventActionCount.CountActionItem item in _items)
            {
                if (item == null) continue;
                if (item.Count > max)
                {
                    max = item.Count;
                    last = item;
                }
            }

            if (count > max)
            {
                switch (_overflow)
                {
                    case OverflowMode.重複最後一組:
                        return last;
                    case OverflowMode.循環:
                        // This maps the count back into 1..max: with max 3, count 4 becomes 1 and
                        // count 5 becomes 2.
                        count = ((count - 1) % max) + 1;
                        break;
                    default:
                        return null;
                }
            }

            // When no item has the resulting count, this returns null and nothing runs. For
            // example, items at 1 and 3 with cycling give nothing on count 5. With duplicate
            // Counts, the first in the list wins.
            return _items.Find(x => x != null && x.Count == count);
        }
    }
}
