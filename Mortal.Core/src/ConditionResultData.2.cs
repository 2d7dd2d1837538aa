/*
 * Evaluates a list of ConditionResultItem checks as a logical OR and counts how many times it has
 * been evaluated. Inspector buttons reset that count or run a test evaluation and write the result
 * to the log.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName= "Mortal/劇情檢查點/條件結果", fileName = "ConditionResult")]
    public class ConditionResultData : ScriptableObject
    {
        [SerializeField] [Label("開發備註")] private string _devNote = "";

        [SerializeField] [Label("數值")] [ReorderableList] private List<ConditionResultItem> _items = new List<ConditionResultItem>();

        [SerializeField] [ReadOnly] private int _count;

        [Button("Reset")]
        private void ResetButton()
        {
            Reset();
        }

        [Button("Test")]
        private void TestButton()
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
            // The count rises before any check runs, so every call is counted whatever the result.
            _count++;

            // Stops at the first item whose Check passes. An empty list yields false.
            for (int i = 0; i < _items.Count; i++)
            {
                if (_items[i].Check())
                {
                    return true;
                }
            }

            return false;
        }
    }
}
