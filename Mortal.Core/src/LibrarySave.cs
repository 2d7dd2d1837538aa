/*
 * Serializable name and count pair, used in UniverseSave's library lists.
 */
using System;

namespace Mortal.Core
{
    [Serializable]
    public class LibrarySave
    {
        public string Name;
        public int Count;
    }
}
