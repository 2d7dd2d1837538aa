/*
 * Evaluates a list of condition items as a logical OR and counts how many times it has been
 * evaluated.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/劇情檢查點/條件結果", fileName = "ConditionResult")]
    public class ConditionResultData : ScriptableObject
    {
        [SerializeField, Label("開發備註")] private string _devNote = "";
        [SerializeField, Label("數值"), ReorderableList] private List<ConditionResultItem> _items = new();
        /// <summary>
        /// Incremented on every Execute call and cleared only by Reset.
        /// </summary>
        [SerializeField, ReadOnly] private int _count;


        [Button("Reset")]
        void ResetButton()
        {
            Reset();
        }

        [Button("Test")]
        void TestButton()
        {
            var result = Execute();
            Debug.Log($"執行結果: {result}");
        }

        public void Reset()
        {
            _count = 0;
        }

        public bool Execute()
        {
            // The counter rises even when the list is empty or no item passes.
            _count++;

            int count = _items.Count;
            for (int i = 0; i < count; i++)
            {
                var data = _items[i];
                // Stops at the first passing item, so later items are not checked; an empty list
                // yields false.
                if (data.Check() == true)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
