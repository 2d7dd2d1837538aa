/*
 * Serializable key and path string pair, both required by its only constructor.
 */
using System;

namespace Mortal.Core
{
    [Serializable]
    public class KeyRebindItem
    {
        public string Key;
        public string Path;

        public KeyRebindItem(string key, string path)
        {
            Key = key;
            Path = path;
        }
    }
}
