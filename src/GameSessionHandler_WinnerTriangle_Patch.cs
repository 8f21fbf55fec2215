using HarmonyLib;

namespace BoplBotl
{
    // The summoned bots go as soon as a winner is shown, and the lobby bots let go of their inputs.
    [HarmonyPatch(typeof(GameSessionHandler), nameof(GameSessionHandler.ActivateWinnerTriangle))]
    internal static class GameSessionHandler_ActivateWinnerTriangle_Patch
    {
        /// <summary>
        /// A prefix, so the bots are gone before the game's own method runs.
        /// </summary>
        public static void Prefix()
        {
            BotManager.RemoveAll();
            // The lobby bots stay in the match but drop every held input.
            LobbyBots.ReleaseInputs();
        }
    }

    // Leaving a level or the game takes the summoned bots along.
    [HarmonyPatch(typeof(GameSessionHandler), nameof(GameSessionHandler.LoadNextLevelScene))]
    internal static class GameSessionHandler_LoadNextLevelScene_Patch
    {
        /// <summary>
        /// Each way out of a level clears the summoned bots before the game's own method runs.
        /// </summary>
        public static void Prefix()
        {
            BotManager.RemoveAll();
        }
    }

    [HarmonyPatch(typeof(GameSessionHandler), nameof(GameSessionHandler.LoadAbilitySelectScene))]
    internal static class GameSessionHandler_LoadAbilitySelectScene_Patch
    {
        public static void Prefix()
        {
            BotManager.RemoveAll();
        }
    }

    [HarmonyPatch(typeof(GameSessionHandler), nameof(GameSessionHandler.InstantlyLoadAbilitySelectScene))]
    internal static class GameSessionHandler_InstantlyLoadAbilitySelectScene_Patch
    {
        public static void Prefix()
        {
            BotManager.RemoveAll();
        }
    }

    /// <summary>
    /// Leaving the game clears them too, so no bot outlives the session.
    /// </summary>
    [HarmonyPatch(typeof(GameSessionHandler), nameof(GameSessionHandler.LeaveGame))]
    internal static class GameSessionHandler_LeaveGame_Patch
    {
        public static void Prefix()
        {
            BotManager.RemoveAll();
        }
    }
}
