/*
 * Inspector settings for a dice-based value: a flat base, a number of dice and how many sides each
 * die has. The defaults are a base of 0 and one six-sided die.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
	[System.Serializable]
	public class DiceStatItem
	{
        [SerializeField, Label("基礎值"), AllowNesting]
        private int _base = 0;

        /// <summary>
        /// AllowNesting lets NaughtyAttributes draw Label and MinValue inside this nested
        /// serializable class. MinValue keeps the count at 1 or more when it is edited in the
        /// inspector.
        /// </summary>
        [SerializeField, Label("骰子數"), AllowNesting, MinValue(1)]
        private int _dice = 1;

        [SerializeField, Label("面數"), AllowNesting, MinValue(1)]
        private int _sides = 6;

        public int Base
        {
            get
            {
                return _base;
            }
        }
        public int Dice
        {
            get
            {
                return _dice;
            }
        }
        public int Sides
        {
            get
            {
                return _sides;
            }
        }
	}

}
