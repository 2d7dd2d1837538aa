/*
 * Serializable key and integer value pair for GameSave's Stats list.
 */
using System;

namespace Mortal.Core
{
    [Serializable]
    public class StatSave
    {
        public string Key;
        public int Value;
    }
}
