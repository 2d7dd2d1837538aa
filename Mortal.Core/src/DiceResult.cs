/*
 * Collects single dice rolls; Result sums them again on each read and is 0 when nothing has been
 * added.
 */
using System.Collections.Generic;
using System.Linq;

namespace Mortal.Core
{
    public class DiceResult
    {
        public List<int> ResultList { get; private set; }

        public int Result => ResultList.Sum();

        public DiceResult()
        {
            ResultList = new List<int>();
        }

        public void AddResult(int result)
        {
            ResultList.Add(result);
        }
    }
}
