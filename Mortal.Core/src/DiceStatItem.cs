/*
 * Serializable dice formula of a base value plus a dice count and a side count; the inspector
 * holds dice and sides at a minimum of 1.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    [System.Serializable]
    public class DiceStatItem
    {
        [SerializeField, AllowNesting, Label("基礎值")] private int _base;

        [SerializeField, AllowNesting, Label("骰子數"), MinValue(1)] private int _dice = 1;

        [SerializeField, AllowNesting, Label("面數"), MinValue(1)] private int _sides = 6;

        public int Base => _base;

        public int Dice => _dice;

        public int Sides => _sides;
    }
}
