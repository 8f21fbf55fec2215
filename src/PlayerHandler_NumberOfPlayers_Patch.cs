/*
 * Makes the player count leave out the bots summoned by the mod's ability, while lobby bots still
 * count as players.
 */
using HarmonyLib;

namespace BoplBotl
{
    [HarmonyPatch(typeof(PlayerHandler), nameof(PlayerHandler.NumberOfPlayers))]
    internal static class PlayerHandler_NumberOfPlayers_Patch
    {
        public static void Postfix(ref int __result)
        {
            var list = PlayerHandler.Get().PlayerList();
            if(list == null)
            {
                return;
            }
            __result -= BotManager.CountBotsIn(list);
        }
    }
}
