/*
 * Serializable book record: id, count, martial level and current level points.
 */
using System;

namespace Mortal.Core
{
    [Serializable]
    public class BookSave
    {
        public string Id;
        public int Count;
        public int MartialLevel;
        public int CurrentLevelPoints;
    }
}
