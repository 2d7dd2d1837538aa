/*
 * Serializable name and integer state pair for one event flag.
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
