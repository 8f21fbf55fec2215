/*
 * After an instant ability is entered, summons a bot for its user when that ability is the mod's
 * own.
 */
using HarmonyLib;
using UnityEngine;

namespace BoplBotl
{
    // Using the mod's ability summons a bot for its user.
    [HarmonyPatch(typeof(InstantAbility), nameof(InstantAbility.EnterAbility))]
    internal static class InstantAbility_EnterAbility_Patch
    {
        public static void Postfix(InstantAbility __instance, PlayerInfo playerInfo)
        {
            // Contains rather than equality, so names with extra text, such as a "(Clone)" suffix,
            // still match.
            if(!__instance.gameObject.name.Contains(AbilityGrid_Awake_Patch.AbilityName))
            {
                return;
            }
            BotManager.Summon(playerInfo);
        }
    }
}
