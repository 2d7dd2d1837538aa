using Steamworks;
using UnityEngine;

namespace Mortal.Free
{
    /// <summary>
    /// Checks on entering the map that a Steam user is signed in. Without one the game still runs;
    /// the check is only logged.
    /// </summary>
    public class SteamCheckManager
    {
        public static SteamCheckManager Instance { get; } = new SteamCheckManager();

        public bool Check()
        {
            bool signedIn = SteamUser.GetSteamID().m_SteamID != 0;
            if (!signedIn)
            {
                Debug.LogWarning("Steam user not signed in.");
            }

            return signedIn;
        }
    }
}
