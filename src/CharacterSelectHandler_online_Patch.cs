using HarmonyLib;

namespace BoplBotl
{
    // Adds the lobby's bots to the player list when an online game starts.
    [HarmonyPatch(typeof(CharacterSelectHandler_online), "ForceStartGame")]
    internal static class CharacterSelectHandler_online_ForceStartGame_Patch
    {
        /// <summary>
        /// Reads the handler's static selfRef field by reflection.
        /// </summary>
        private static readonly AccessTools.FieldRef<CharacterSelectHandler_online> SelfRef = AccessTools.StaticFieldRefAccess<CharacterSelectHandler_online>(AccessTools.Field(typeof(CharacterSelectHandler_online), "selfRef"));

        public static void Postfix(PlayerColors pcs)
        {
            if (GameLobby.isPlayingAReplay) return; // replays get no bots
            PlayerColors colors = pcs;
            if (colors == null && SelfRef() != null) // fall back to the handler's own colors
                colors = SelfRef().playerColors;
            // Outside a valid lobby the count reads 0.
            LobbyBots.AddBots(PlayerHandler.Get().PlayerList(), OnlineBots.Count, colors);
        }
    }

    // Carries the bots over a level change.
    [HarmonyPatch(typeof(SteamManager), "ForceLoadNextLevel")]
    internal static class SteamManager_ForceLoadNextLevel_Patch
    {
        /// <summary>
        /// The stash must run before the level change and the restore after it. The two always run
        /// as a pair.
        /// </summary>
        public static void Prefix()
        {
            LobbyBots.StashForNextLevel();
        }

        public static void Postfix()
        {
            LobbyBots.RestoreAfterNextLevel();
        }
    }

    // Takes the bots out of the player list before the previous choices are loaded.
    [HarmonyPatch(typeof(CharacterSelectHandler_online), "LoadPreviousChoices")]
    internal static class CharacterSelectHandler_online_LoadPreviousChoices_Patch
    {
        public static void Prefix()
        {
            // Runs before the game's method, so the previous choices are loaded without the bots
            // in the list.
            LobbyBots.RemoveFromPlayerList();
        }
    }
}
