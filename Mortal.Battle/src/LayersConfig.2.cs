/*
 * Fixed integers named Transition, Player and Dodge, shared read-only by other code.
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
