/*
 * Serializable id and count pair, also used for GameSave's consumables.
 */
using System;

namespace Mortal.Core
{
    [Serializable]
    public class MiscSave
    {
        public string Id;
        public int Count;
    }
}
