/*
 * Serializable pair of a GameSave and a slot string, which starts empty.
 */
using System;

namespace Mortal.Core
{
	[Serializable]
    public class AutoGameSave
    {
        public GameSave GameSave;
	    public string Slot = "";

    }
}
