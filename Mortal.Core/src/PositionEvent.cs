/*
 * Picks a weighted random result string: Update turns each entry's weight into a consecutive
 * number range, and GetRandomResult draws from 1 to the total weight and returns the entry whose
 * range holds the draw. Update must follow the last Add, since Min and Max stay 0 until then and
 * no draw would match.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mortal.Core
{
    public class PositionEvent
    {
        private List<PositionEventRate> _list;

        public PositionEvent()
        {
            _list = new List<PositionEventRate>();
        }

        public void Add(PositionEventRate item)
        {
            // A second entry with an existing ResultType is dropped, so the first weight wins.
            if (_list.Exists(x => x.ResultType == item.ResultType))
            {
                return;
            }
            
            _list.Add(item);
        }

        /// <summary>
        /// Ranges start at 1 and follow each other with no gap. Rates 3 and 5 give 1–3 and 4–8.
        /// </summary>
        public void Update()
        {
            int curentValue = 1;
            for (int i = 0; i < _list.Count; i++)
            {
                PositionEventRate item = _list[i];
                item.Min = curentValue;
                // A Rate of 0 gives Max = Min − 1, an empty range, and the next entry starts at
                // the same value.
                item.Max = item.Min + item.Rate - 1;
                curentValue = item.Max + 1;
            }
        }

        public string GetRandomResult()
        {
            int totalRate = GetTotalRate();
            // Unity's integer Random.Range excludes its upper bound, so the +1 makes totalRate
            // reachable.
            int value = Random.Range(1, totalRate + 1);
            return Get(value);
        }

        public string Get(int value)
        {
            PositionEventRate item = _list.FirstOrDefault(x => x.Min <= value && x.Max >= value);
            if (item != null)
            {
                return item.ResultType;
            }

            // Fallback when no range contains value, such as before Update has run or with an
            // empty list.
            return "001";
        }

        private int GetTotalRate()
        {
            int value = 0;
            foreach (var item in _list)
            {
                value += item.Rate;
            }

            return value;
        }
    }
    
    public class PositionEventRate
    {
        public string ResultType { get; private set; }

        public int Rate { get; set; }
        
        public int Min { get; set; }

        public int Max { get; set; }
        
        public PositionEventRate(string type, int rate)
        {
            ResultType = type;
            Rate = rate;
        }
    }
}
