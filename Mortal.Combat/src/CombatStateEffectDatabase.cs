/*
 * Asset that holds the list of state effects and finds one by Key. Two inspector buttons help
 * maintain it: one sorts the list by asset name, and the other logs each effect that has an empty
 * slot in its Units.
 */
using System.Linq;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/Combat/State Effect Database", fileName = "CombatStateEffectDatabase")]
    public class CombatStateEffectDatabase : ScriptableObject
    {
        [SerializeField, Label("狀態清單"), ReorderableList]
        private CombatStateEffectScriptable[] _items = null;

        [Button("重新排序")]
        private void Reorder()
        {
            // Builds a new array sorted by asset name and replaces the serialized one.
            _items = (from x in _items
                      orderby x.name
                      select x)
                         .ToArray();

        }

        [Button("資料驗證")]
        private void DataValidate()
        {
            foreach (var item in _items)
            {
                foreach (var unit in item.Units)
                {
                    // Reports the effect once for each empty slot, so two gaps give two log lines.
                    if (unit == null)
                    {
                        Debug.Log(item.name + " 設定效果項目有遺失。");
                    }
                }
            }
        }

        public CombatStateEffectScriptable GetByKey(string key)
        {
            // With repeated keys the first match wins; with no match the result is null.
            return _items.FirstOrDefault(m => m.Key == key);
        }
    }
}
