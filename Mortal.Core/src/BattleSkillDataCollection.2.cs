/*
 * Collects BattleSkillData assets, finds a skill by its Key (first match, or null) and applies
 * state changes to them by key or all at once.
 */
using System.Linq;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/戰役/技能資料集合")]
    public class BattleSkillDataCollection : CollectionData<BattleSkillData>
    {
        [Button("排序")]
        private void Sort()
        {
            Resort();
        }

        public BattleSkillData GetByKey(string key)
        {
            return _list.FirstOrDefault(x => x.Key == key);
        }

        /// <summary>
        /// Unknown keys are ignored silently. A found skill has both its active flag and its level
        /// overwritten.
        /// </summary>
        public void Set(string key, bool active, int level)
        {
            BattleSkillData data = GetByKey(key);
            if (data != null)
            {
                data.Setup(active, level);
            }
        }

        /// <summary>
        /// Puts every skill in the list back to level 1 and inactive.
        /// </summary>
        public void ResetData()
        {
            foreach (BattleSkillData data in _list)
            {
                data.ResetData();
            }
        }
    }
}
