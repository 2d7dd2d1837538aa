/*
 * A collection of GameStat entries looked up by stat type. Reset resets each entry, and Add and
 * Set modify the first stat whose type matches.
 */
using System.Linq;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/數值/數值集合")]
    public class PlayerStatData : CollectionData<GameStat>
    {
        [Button("排序")]
        private void Sort()
        {
            Resort();
        }

        public void Reset()
        {
            foreach (var item in _list)
            {
                item.Reset();
            }
        }

        public GameStat Get(GameStatType type)
        {
            // Returns null when no stat has this type.
            return _list.FirstOrDefault(x => x.StatType == type);
        }

        public void Add(GameStatType type, int value)
        {
            var stat = Get(type);
            // Add and Set expect the type to be in the list, because they use the result of Get
            // without checking it.
            stat.AddValue(value, true);
        }

        public void Set(GameStatType type, int value)
        {
            var stat = Get(type);
            stat.SetValue(value);
        }
    }
}
