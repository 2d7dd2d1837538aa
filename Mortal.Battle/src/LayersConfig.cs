/*
 * Fixed physics layer indices for transition, player and dodge, shared as static readonly values.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public static class LayersConfig
    {
        public static readonly int Transition = 8;
        public static readonly int Player = 14;
        public static readonly int Dodge = 15;
    }
}
