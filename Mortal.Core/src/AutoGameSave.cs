/*
 * Pairs a serializable game save with the slot string it belongs to.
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
