namespace OBB.Framework.Utils
{
    public static class RandomUtils
    {
        /// <summary>
        /// A value from [min1, max1] with the given chance, else from [min2, max2].
        /// </summary>
        public static float RandomFromTwoRanges(float min1, float max1, float min2, float max2, float firstRangeChance)
        {
            if (UnityEngine.Random.value < firstRangeChance)
                return UnityEngine.Random.Range(min1, max1);
            return UnityEngine.Random.Range(min2, max2);
        }
    }
}
