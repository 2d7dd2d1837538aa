/*
 * Both overloads report that the companion start should not be delayed, returning false whatever
 * inputs they receive.
 */
namespace LegendOfMortalAccessibilityMod;

internal static class SteamLaunchGuard
{
    public static bool ShouldDelayCompanionStart(bool steamApiPresent, bool appIdFilePresent, string steamAppId, string steamGameId, string steamOverlayGameId)
    {
        return false;
    }

    public static bool ShouldDelayCompanionStart(string gameRoot)
    {
        return false;
    }
}
