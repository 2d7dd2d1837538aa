/*
 * Collection of battle skill assets with key lookup and bulk updates; Set and ResetData write
 * through to the individual BattleSkillData assets.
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
        void Sort()
        {
            Resort();
        }

        public BattleSkillData GetByKey(string key)
        {
            // Linear scan that returns the first skill with a matching Key, or null.
            return _list.FirstOrDefault(x => x.Key == key);
        }

        public void Set(string key, bool active, int level)
        {
            var item = GetByKey(key);
            // An unknown key is ignored without any message.
            if (item != null)
            {
                item.Setup(active, level);
            }
        }


        public void ResetData()
        {
            foreach (var skill in _list)
            {
                skill.ResetData();
            }
        }
    }
}
