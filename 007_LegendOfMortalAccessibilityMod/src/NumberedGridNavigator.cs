/*
 * Moves focus through a grid four columns wide whose items are known by a 1-based number read from
 * their labels. Move keeps only items with positive numbers and sorts them. It looks up the
 * current item's number, works out the target number, and maps that number back to the caller's
 * index. TryParseNumber gets that number from a label so the caller can build the items.
 */
namespace LegendOfMortalAccessibilityMod
{
    /// <summary>
    /// Pairs the caller's own item index with its grid number. The navigator ignores any number
    /// that is zero or below.
    /// </summary>
    internal struct NumberedGridItem
    {
        public readonly int Index;
        public readonly int Number;

        public NumberedGridItem(int index, int number)
        {
            Index = index;
            Number = number;
        }
    }

    internal static class NumberedGridNavigator
    {
        /// <summary>
        /// The number of items in a row. A vertical move steps the number by this amount.
        /// </summary>
        private const int Columns = 4;

        public static int Move(
            System.Collections.Generic.IList<NumberedGridItem> items,
            int currentIndex,
            int direction,
            bool horizontal)
        {
            System.Collections.Generic.List<NumberedGridItem> sorted = GetSortedItems(items);
            if (sorted.Count == 0)
            {
                // With no numbered items there is nothing to move to, so the result is -1.
                return -1;
            }

            int currentNumber = FindNumber(sorted, currentIndex);
            if (currentNumber < 0)
            {
                // If the current index is not a numbered item, focus goes to the item with the
                // lowest number.
                return sorted[0].Index;
            }

            // A vertical move from 6 goes to 10 with direction +1 and to 2 with direction -1.
            int targetNumber = horizontal
                ? MoveHorizontalNumber(currentNumber, direction)
                : currentNumber + direction * Columns;
            int targetIndex = FindIndexByNumber(sorted, targetNumber);
            // If no item has the target number, for example past the first or last row or at a
            // gap, the current index is returned unchanged.
            return targetIndex < 0 ? currentIndex : targetIndex;
        }

        public static bool TryParseNumber(string label, out int number)
        {
            number = -1;
            string safeLabel = AccessibleText.Clean(label);
            // The number after the fixed word is tried first. If that fails, trailing digits are
            // used. Digits that overflow an int make int.TryParse fail, and the method returns
            // false.
            System.Text.RegularExpressions.Match match =
                System.Text.RegularExpressions.Regex.Match(
                    safeLabel,
                    @"结局\s*([0-9]+)");
            if (!match.Success)
            {
                match = System.Text.RegularExpressions.Regex.Match(
                    safeLabel,
                    @"([0-9]+)\s*$");
            }
            return match.Success &&
                   int.TryParse(match.Groups[1].Value, out number);
        }

        private static int MoveHorizontalNumber(int number, int direction)
        {
            // The column comes from the 1-based number: 7 is in column 2, and moving right gives
            // column 3, which is number 8. From 8, moving right is clamped to column 3, so the
            // move stays on 8 and never wraps to the next row.
            int column = (number - 1) % Columns;
            int next = Clamp(column + direction, 0, Columns - 1);
            return number + (next - column);
        }

        private static System.Collections.Generic.List<NumberedGridItem> GetSortedItems(
            System.Collections.Generic.IList<NumberedGridItem> items)
        {
            var sorted = new System.Collections.Generic.List<NumberedGridItem>();
            if (items != null)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    // Labels that could not be parsed have no positive number and are left out.
                    if (items[i].Number > 0)
                    {
                        sorted.Add(items[i]);
                    }
                }
            }

            sorted.Sort(delegate(NumberedGridItem left, NumberedGridItem right)
            {
                // Ties on Number are broken by Index, so with duplicate numbers FindIndexByNumber
                // returns the lowest index.
                int comparison = left.Number.CompareTo(right.Number);
                return comparison == 0
                    ? left.Index.CompareTo(right.Index)
                    : comparison;
            });
            return sorted;
        }

        private static int FindNumber(
            System.Collections.Generic.List<NumberedGridItem> items,
            int index)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].Index == index)
                {
                    return items[i].Number;
                }
            }
            return -1;
        }

        private static int FindIndexByNumber(
            System.Collections.Generic.List<NumberedGridItem> items,
            int number)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].Number == number)
                {
                    return items[i].Index;
                }
            }
            return -1;
        }

        private static int Clamp(int value, int min, int max)
        {
            if (value < min)
            {
                return min;
            }
            return value > max ? max : value;
        }
    }
}
