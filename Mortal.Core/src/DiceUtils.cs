/*
 * Rolls dice with Unity's random generator and collects each face value into a DiceResult.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Mortal.Core
{
    public static class DiceUtils
    {
        public static DiceResult GetDiceResult(int dice, int sides = 6)
        {
            DiceResult result = new DiceResult();

            // A zero or negative dice count returns the fresh result with no values added.
            if (dice <= 0)
            {
                return result;
            }

            List<string> list = new List<string>();

            for (int i = 1; i <= dice; i++)
            {
                int value = GetDiceValue(sides);
                list.Add(value.ToString());
                result.ResultList.Add(value);
            }

            return result;
        }
        
        public static int GetDiceValue(int number)
        {
            // Unity's integer Random.Range excludes its upper bound, so number + 1 gives 1..number
            // inclusive; number 6 yields 1 to 6.
            return Random.Range(1, number + 1);
        }
    }
}
