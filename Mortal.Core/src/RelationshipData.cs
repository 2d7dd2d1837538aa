/*
 * Holds the full set of relationship stats and applies lookups, resets, value changes and avatar
 * releases to them by type. Each operation either scans every entry or finds the first entry whose
 * Type matches.
 */
using NaughtyAttributes;
using System.Linq;
using UnityEngine;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/好感度/好感度集合")]
    public class RelationshipData : CollectionData<RelationshipStat>
    {
        [Button("排序")]
        void Sort()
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

        public RelationshipStat Get(RelationshipStatType type)
        {
            // Returns null when no entry has this type. If two entries share a type, only the
            // first one is ever seen.
            var item = _list.FirstOrDefault(x => x.Type == type);

            return item;
        }

        public void Add(RelationshipStatType type, int value)
        {
            // Precondition for Add and Set: an entry of this type must exist, because the result
            // of Get is used without a null check.
            var data = Get(type);

            data.AddValue(value);
        }

        public void Set(RelationshipStatType type, int value)
        {
            var data = Get(type);

            data.SetValue(value);
        }

        public void ReleaseAll()
        {
            foreach (var item in _list)
            {
                item.AvatarReference.Release();
            }
        }

        public bool HasAnyActive()
        {
            foreach (var item in _list)
            {
                if (item.Active)
                    return true;
            }
            return false;
        }
    }
}
