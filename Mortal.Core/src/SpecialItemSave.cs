/*
 * Serializable id and count pair held in GameSave's SpecialItems list.
 */
using System;

namespace Mortal.Core
{
    [Serializable]
    public class SpecialItemSave
    {
        public string Id;
        public int Count;
    }
}
