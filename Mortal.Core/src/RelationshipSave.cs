/*
 * Serializable relationship entry: key, integer value and active flag.
 */
using System;

namespace Mortal.Core
{
    [Serializable]
    public class RelationshipSave
    {
        public string Key;
        public int Value;
        public bool Active;
    }
}
