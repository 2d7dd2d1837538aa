/*
 * Serializable display size, kept non-negative in the inspector, plus a colour.
 */
using System;
using UnityEngine;

namespace Mortal.Combat
{
    [Serializable]
    public class CombatDisplaySetting
    {
        [Min(0)] public float Size;
        public Color Color;
    }
}
