/*
 * Serializable record of one battle skill's key, level and active flag.
 */
using System;

namespace Mortal.Core
{
    [Serializable]
    public class BattleSkillSave
    {
        public string Key;
	    public int Level;
        public bool Active;

    }
}
