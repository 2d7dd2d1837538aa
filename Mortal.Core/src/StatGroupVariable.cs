/*
 * An asset that combines a list of StatValueReference values into one integer. GetResult first
 * reads every reference and then reduces the list according to _groupType.
 */
namespace Mortal.Core
{
    using System.Collections.Generic;
    using System.Linq;

    using NaughtyAttributes;

    using UnityEngine;

    [CreateAssetMenu(menuName = "Mortal/數值/數值變數", fileName = "StatGroupVariable")]
    public class StatGroupVariable : ScriptableObject
    {
        [Label("計算類型")]
        [SerializeField]
        [AllowNesting]
        private StatGroupType _groupType = StatGroupType.Sum;

        [SerializeField]
        private List<StatValueReference> _value;

        public int GetResult()
        {
            var nums = new List<int>();
            foreach (var item in _value)
            {
                nums.Add(item.GetValue());
            }

            // The result starts at 0, so a group type with no case here returns 0.
            int result = 0;
            switch (_groupType)
            {
                case StatGroupType.Sum:
                    // For example, the values 2, 3 and 4 give Sum 9, Max 4, Min 2 and Multiply 24.
                    // With an empty list, Sum gives 0 and Multiply gives its seed of 1, but LINQ
                    // Max and Min throw InvalidOperationException.
                    result = nums.Sum();
                    break;
                case StatGroupType.Max:
                    result = nums.Max();
                    break;
                case StatGroupType.Min:
                    result = nums.Min();
                    break;
                case StatGroupType.Multiply:
                    result = nums.Aggregate(1, (x, y) => x * y);
                    break;

                default:
                    break;
            }

            return result;
        }
    }
}
