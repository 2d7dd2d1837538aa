/*
 * Collects single dice values in order through AddResult and reports their total through Result.
 * The constructor creates the list, so ResultList is never null.
 */
using System.Collections.Generic;
using System.Linq;

namespace Mortal.Core
{
    public class DiceResult
    {
        public List<int> ResultList { get; private set; }

        /// <summary>
        /// Summed again on every read. With no results added the total is 0, and for values 3, 5
        /// and 1 it is 9.
        /// </summary>
        public int Result
        {
            get
            {
                return ResultList.Sum();
            }
        }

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
