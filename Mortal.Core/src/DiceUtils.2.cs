/*
 * Rolls a number of dice with a given side count and collects each face value in a DiceResult.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Mortal.Core
{
    public static class DiceUtils
    {
        public static DiceResult GetDiceResult(int dice, int sides = 6)
        {
            var result = new DiceResult();
            // Zero or negative dice give an empty result rather than an error.
            if (dice <= 0)
            {
                return result;
            }

            List<string> textList = new List<string>();

            for (int i = 1; i <= dice; i++)
            {
                int value = GetDiceValue(sides);
                textList.Add(value.ToString());
                result.ResultList.Add(value);
            }

            return result;
        }

        /// <summary>
        /// Unity's integer Range excludes its upper bound, so number + 1 makes faces run from 1 to
        /// number; six sides yield 1 to 6.
        /// </summary>
        public static int GetDiceValue(int number) => UnityEngine.Random.Range(1, number + 1);
    }
}
