// Stands in for Steamworks.NET, the Steam client's API. Steam is a sign-in service that is not rebuilt here: every call
// answers as it does when no Steam client is running (no user, no achievements stored, not a Steam Deck).
namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;

        public CSteamID(ulong id) { m_SteamID = id; }
    }

    public static class SteamUser
    {
        // No one is signed in: the nil id.
        public static CSteamID GetSteamID() => new CSteamID(0);
    }

    public static class SteamUserStats
    {
        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = false;
            return false;
        }

        public static bool SetAchievement(string pchName) => false;

        public static bool StoreStats() => false;
    }

    public static class SteamUtils
    {
        public static bool IsSteamRunningOnSteamDeck() => false;
    }
}
