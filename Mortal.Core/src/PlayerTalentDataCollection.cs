/*
 * Holds the talent assets and routes id-based changes to them. Get returns the first asset whose
 * Id matches. Set and Add look a talent up with Get and forward to Setup or AddLevel, and they do
 * nothing when the id is unknown. Reset zeroes the level of every talent in the list.
 */
namespace Mortal.Core
{
    using NaughtyAttributes;

    using System.Linq;

    using UnityEngine;

    [CreateAssetMenu(menuName = "Mortal/天賦/資料集合", fileName = "PlayerTalent")]
    public class PlayerTalentDataCollection : CollectionData<PlayerTalentData>
    {
        [Button("排序")]
        private void Sort() => Resort();

        public void Reset()
        {
            foreach (var item in _list)
            {
                item.Reset();
            }
        }

        public PlayerTalentData Get(string id)
        {
            // When ids are duplicated the first match wins, and an unknown id returns null.
            return _list.FirstOrDefault(x => x.Id == id);
        }

        public void Set(string id, int level)
        {
            var data = Get(id);
            if (data != null)
            {
                data.Setup(level);
            }
        }

        public void Add(string id, int level)
        {
            var data = Get(id);
            if (data != null)
            {
                data.AddLevel(level);
            }
        }
    }
}
