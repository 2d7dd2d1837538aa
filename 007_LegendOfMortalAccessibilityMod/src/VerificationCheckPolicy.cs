/*
 * Decides whether to run the runtime verification probe. It always runs before the first check and
 * never runs once verification has succeeded. Otherwise it runs only after probeTicks have passed.
 */
namespace LegendOfMortalAccessibilityMod
{
    internal static class VerificationCheckPolicy
    {
        public static bool ShouldRunRuntimeVerificationProbe(
            bool hasChecked,
            bool verified,
            long nowTicks,
            long lastCheckTicks,
            long probeTicks)
        {
            if (!hasChecked)
            {
                return true;
            }

            if (verified)
            {
                return false;
            }

            // Example with probeTicks 10 and lastCheckTicks 100: now 109 gives false, and now 110
            // gives true.
            return nowTicks - lastCheckTicks >= probeTicks;
        }
    }
}
