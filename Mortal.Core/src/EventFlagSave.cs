/*
 * Serializable pair of a flag name and its integer state.
 */
using System;

namespace Mortal.Core
{
    [Serializable]
    public class EventFlagSave
    {
        public string Name;
        public int State;
    }
}
