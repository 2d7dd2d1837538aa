/*
 * A keyed integer modifier; CombatStatItem sums these values and finds each one by its Key.
 */
using System;
using UnityEngine;

namespace Mortal.Combat
{
    [Serializable]
    public class CombatEffectModifyItem
    {
        public string Key;
        public int Value;

        public CombatEffectModifyItem(string key, int value)
        {
            Key = key;
            Value = value;
        }
    }
}
