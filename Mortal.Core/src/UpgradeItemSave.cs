/*
 * Serializable upgrade entry: key, current level, points and whether already developed.
 */
using System;

namespace Mortal.Core
{
    [Serializable]
    public class UpgradeItemSave
    {
        public string Key;
        public int CurrentLevel;
        public int CurrentPoints;
        public bool AlreadyDevelop;
    }
}
