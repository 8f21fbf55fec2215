namespace BoplBotl
{
    // The host's extra bots, shared with the lobby through its metadata: the host sets the count,
    // everyone else reads it.
    internal static class OnlineBots
    {
        private const string LobbyKey = "BoplBotl.Bots";
        public const int MaxBots = 3; // the toggle caps itself to the free slots

        public static int Count
        {
            get
            {
                if (SteamManager.instance == null || !SteamManager.instance.currentLobby.Id.IsValid) return 0;
                int count;
                string data = SteamManager.instance.currentLobby.GetData(LobbyKey);
                // Missing, unparsable or out-of-range data all read as 0.
                return int.TryParse(data, out count) && count >= 0 && count <= MaxBots ? count : 0;
            }
        }

        public static void SetCount(int count)
        {
            // Calls from anyone but the lobby owner change nothing.
            if (!SteamManager.LocalPlayerIsLobbyOwner || SteamManager.instance == null) return; // host's say-so
            // Out-of-range values reset to 0 rather than clamping.
            if (count < 0 || count > MaxBots) count = 0;
            SteamManager.instance.currentLobby.SetData(LobbyKey, count.ToString());
        }
    }
}
