/*
 * An integer stat built from a base value plus a list of keyed modifiers. FinalValue and
 * ModifyValue are cached and refreshed by UpdateFinalValue, which the constructor, AddModify and
 * RemoveModify call. SetBaseValue does not call it, so UpdateFinalValue must follow it before
 * FinalValue is read. The buff and debuff helpers read the modifier list directly and ignore the
 * cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mortal.Combat
{
    [Serializable]
    public class CombatStatItem
    {
        public int BaseValue { get; private set; } = 0;
        public List<CombatEffectModifyItem> ModifyList { get { return _modifyList; } }
        /// <summary>
        /// 總體的更動數值 會跟 BaseValue 影響 FinalValue
        /// </summary>
        public int ModifyValue { get; private set; }
        public int FinalValue { get; private set; }
        private List<CombatEffectModifyItem> _modifyList;

        public CombatStatItem(int baseValue)
        {
            BaseValue = baseValue;
            _modifyList = new List<CombatEffectModifyItem>();
            UpdateFinalValue();
        }
        /// <summary>
        /// Example: base 10 with modifiers +5 and -3 gives ModifyValue 2 and FinalValue 12.
        /// </summary>
        public void UpdateFinalValue()
        {
            int total = 0;
            foreach(CombatEffectModifyItem item in _modifyList)
            {
                total += item.Value;
            }
            ModifyValue = total;
            int final = BaseValue + total;
            FinalValue = final;
        }
        public void SetBaseValue(int value)
        {
            BaseValue = value;
        }
        public bool ExistModify(string key)
        {
            return _modifyList.Exists(x => x.Key == key);
        }
        /// <summary>
        /// Keys are unique. Adding an existing key keeps the old value rather than replacing or
        /// stacking it, though the cache is still recomputed.
        /// </summary>
        public void AddModify(string key,int value)
        {
            if (!ExistModify(key))
            {
                _modifyList.Add(new CombatEffectModifyItem(key, value));
            }
            UpdateFinalValue();
        }
        /// <summary>
        /// Removing a key that is absent changes nothing apart from the recompute.
        /// </summary>
        public void RemoveModify(string key)
        {
            CombatEffectModifyItem item = _modifyList.FirstOrDefault(x => x.Key == key);
            if (item != null)
            {
                _modifyList.Remove(item);
            }
            UpdateFinalValue();
        }
        /// <summary>
        /// Weighs positive modifiers by size with falling weights, reading each as a percent. For
        /// +30, +20 and +10 the result is 0.3×1 + 0.2×0.8 + 0.1×0.6 = 0.52. From the sixth largest
        /// on, values count zero, and with no positives the result is 0.
        /// </summary>
        public float GetBuffWeight()
        {
            // 1. 收集所有正數
            List<int> allPositives = new List<int>();
            for (int i = 0; i < _modifyList.Count; i++)
            {
                int val = _modifyList[i].Value;
                if (val > 0)
                {
                    allPositives.Add(val);
                }
            }

            // 2. 排序所有正數 (複製，不改變原順序)
            var sortedPositives = allPositives
                .Where(x => x > 0)
                .OrderByDescending(x => x)
                .ToList();

            // 3. 權重張量 (1, 0.8, 0.6, 0.4, 0.2, 0...)
            //    我們做一個 array，超過 4 upto 0
            float[] weights = new float[] { 1f, 0.8f, 0.6f, 0.4f, 0.2f };

            // 4. 應用「大正數 × 高權重」
            float multiplierSum = 0f;
            for (int i = 0; i < sortedPositives.Count; i++)
            {
                float w = (i < weights.Length) ? weights[i] : 0f;
                multiplierSum += sortedPositives[i] * w / 100f;
            }
            return multiplierSum;
        }
        /// <summary>
        /// Multiplies one factor of (1 + v/100) per negative modifier, so debuffs compound instead
        /// of adding. For -10 and -20 the result is 0.9 × 0.8 = 0.72. With no negatives it is 1,
        /// and a -100 modifier makes it 0.
        /// </summary>
        public float GetDebuffMultiplier()
        {
            // 1. 收集所有負數
            List<int> allNegatives = new List<int>();
            for (int i = 0; i < _modifyList.Count; i++)
            {
                int val = _modifyList[i].Value;
                if (val < 0)
                {
                    allNegatives.Add(val);
                }
            }

            // 2. 過濾出負數
            var negativesToCount = allNegatives
                .Where(x => x < 0)
                .ToList();

            // 3. 計算 total
            //    例如 -10 => (1 + (-10/100)) = 0.9
            float finalMultiplier = 1f;
            for (int i = 0; i < negativesToCount.Count; i++)
            {
                finalMultiplier *= (1f + negativesToCount[i] / 100f);
            }

            return finalMultiplier;
        }
    }
}
