/*
 * Serializable pairing of a name string with a state effect asset.
 */
namespace Mortal.Combat
{
    using System;

    [Serializable]
    public class CombatStateEffectDataItem
    {
        public string Name;
        public CombatStateEffectScriptable Item;
    }
}
