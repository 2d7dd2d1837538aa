/*
 * Throttles periodic probes by timestamps in ticks and filters story text before position
 * matching. A lastProbeTicks of 0 or less means never probed. A clock that moved backwards also
 * allows a probe, so throttling cannot stall.
 */
using System;

namespace LegendOfMortalAccessibilityMod
{
    internal static class RuntimeScanPolicy
    {
        public static bool ShouldRunProbe(long nowTicks, long lastProbeTicks, int intervalMilliseconds)
        {
            if (lastProbeTicks <= 0)
            {
                return true;
            }
            if (nowTicks < lastProbeTicks)
            {
                return true;
            }
            // There are 10,000 ticks per millisecond, so 250 ms gives 2,500,000 ticks. Intervals
            // below 1 ms are raised to 1 ms.
            long interval = 10000L * Math.Max(1, intervalMilliseconds);
            return nowTicks - lastProbeTicks >= interval;
        }

        /// <summary>
        /// Records now as the last probe only when a probe is allowed, so a rejected call leaves
        /// the timer unchanged.
        /// </summary>
        public static bool TryMarkProbe(long nowTicks, ref long lastProbeTicks, int intervalMilliseconds)
        {
            if (!ShouldRunProbe(nowTicks, lastProbeTicks, intervalMilliseconds))
            {
                return false;
            }
            lastProbeTicks = nowTicks;
            return true;
        }

        public static bool ShouldTryPositionStoryMatch(string storyText, bool hasPositionContext)
        {
            string clean = AccessibleText.Clean(storyText);
            // Story text is matched only with position context, when it is non-empty, and when
            // StoryNoiseFilter does not suppress it.
            return hasPositionContext && clean.Length > 0 && !StoryNoiseFilter.ShouldSuppress(clean);
        }
    }
}
