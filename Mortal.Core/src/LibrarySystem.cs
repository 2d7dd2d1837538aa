/*
 * Groups the four library collections and copies their counters to and from a UniverseSave, one
 * save list per collection in a fixed pairing. Instance finds the loaded asset on first use and
 * caches it. Save writes only entries with a positive count, and Load resets each collection
 * before it applies the saved counts.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Core
{
    /// <summary>
    /// 講經堂管理設定
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/系統/講經堂")]
    public class LibrarySystem : ScriptableObject
    {
        [SerializeField, Label("奪命譜")] private LibraryItemCollection _dead = default;
        [SerializeField, Label("汗青書")] private LibraryItemCollection _endgame = default;
        [SerializeField, Label("風雲史")] private LibraryItemCollection _achievement = default;
        [SerializeField, Label("結局CG")] private LibraryItemCollection _endCg = default;

        public LibraryItemCollection Dead => _dead;
        public LibraryItemCollection EndGame => _endgame;
        public LibraryItemCollection Achievement => _achievement;
        public LibraryItemCollection EndCg => _endCg;

        // --------------------------------------------------------------------
        // Instance
        private static LibrarySystem _instance;
        /// <summary>
        /// Uses Resources.FindObjectsOfTypeAll, which also sees loaded assets that are not in a
        /// scene, and keeps the first one found. Unity's null check treats a destroyed object as
        /// missing, so the search runs again in that case. If nothing is found, an error is logged
        /// and null is returned.
        /// </summary>
        public static LibrarySystem Instance
        {
            get
            {
                if (!_instance)
                    _instance = Resources.FindObjectsOfTypeAll<LibrarySystem>().FirstOrDefault();

                if (!_instance)
                    Debug.LogError("LibrarySystem instance not exist.");

                return _instance;
            }
        }

        // --------------------------------------------------------------------
        public void Reset()
        {
            _dead.Reset();
            _endgame.Reset();
            _achievement.Reset();
            _endCg.Reset();
        }

        public void Save(UniverseSave save)
        {
            // The pairing LibraryData1..4 with dead, endgame, achievement and endCg must match
            // Load, or counts land in the wrong collection.
            SaveItems(_dead, save.LibraryData1);
            SaveItems(_endgame, save.LibraryData2);
            SaveItems(_achievement, save.LibraryData3);
            SaveItems(_endCg, save.LibraryData4);
        }

        public void Load(UniverseSave save)
        {
            LoadItems(_dead, save.LibraryData1);
            LoadItems(_endgame, save.LibraryData2);
            LoadItems(_achievement, save.LibraryData3);
            LoadItems(_endCg, save.LibraryData4);
        }

        private void SaveItems(LibraryItemCollection collection, List<LibrarySave> save)
        {
            // Appends to the given list without clearing it. An item with count 3 is written as
            // {name, 3}, and an item with count 0 leaves no record.
            foreach (var item in collection.List)
            {
                if (item.Count > 0)
                {
                    save.Add(new LibrarySave()
                    {
                        Name = item.name,
                        Count = item.Count
                    });
                }
            }
        }

        private void LoadItems(LibraryItemCollection collection, List<LibrarySave> save)
        {
            // Resetting first stops items that are absent from the save from keeping earlier
            // counts. A null list leaves only the reset.
            collection.Reset();

            if(save != null)
            {
                foreach (var item in save)
                {
                    collection.Set(item.Name, item.Count);
                }
            }
        }
    }
}
