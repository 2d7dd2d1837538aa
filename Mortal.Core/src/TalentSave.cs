/*
 * Serializable talent record holding an id and an integer level.
 */
using System;

namespace Mortal.Core
{
    [Serializable]
    public class TalentSave
    {
        public string Id;
        public int Level;
    }
}
