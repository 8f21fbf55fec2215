/*
 * Checks that loading the plug-in patched every target method and hooked the scene loads. For each
 * target, Harmony's patch info must exist and list Constants.ModId among its owners. The start-up
 * log must carry the banner. Loading the character-select scenes must then produce one online BOTS
 * button and four per-box bot buttons.
 */
using System.Linq;
using System.Reflection;
using BoplBotl.Example;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace BoplBotl.Tests
{
    public class PluginTests
    {
        public PluginTests() { Game.Reset(); }

        [Fact]
        public void LoadingThePluginPatchesEveryTargetAndHooksTheScenes()
        {
            MethodBase[] targets =
            {
                AccessTools.Method(typeof(AbilityGrid), "Awake"),
                AccessTools.Method(typeof(AudioManager), "Play", new[] { typeof(string), typeof(float) }),
                AccessTools.Method(typeof(AudioManager), "Play", new[] { typeof(string), typeof(float), typeof(float) }),
                AccessTools.Method(typeof(InstantAbility), "EnterAbility"),
                AccessTools.Method(typeof(PlayerHandler), "NumberOfPlayers"),
                AccessTools.Method(typeof(Updater), "TickSimulation"),
                AccessTools.Method(typeof(CharacterSelectHandler), "TryStartGame_inner"),
                AccessTools.Method(typeof(CharacterSelectHandler), "LoadPreviousChoices"),
                AccessTools.Method(typeof(CharacterSelectHandler_online), "ForceStartGame"),
                AccessTools.Method(typeof(CharacterSelectHandler_online), "LoadPreviousChoices"),
                AccessTools.Method(typeof(SteamManager), "ForceLoadNextLevel"),
                AccessTools.Method(typeof(GameSessionHandler), "SpawnPlayers"),
                AccessTools.Method(typeof(GameSessionHandler), "ActivateWinnerTriangle"),
                AccessTools.Method(typeof(GameSessionHandler), "LoadNextLevelScene"),
                AccessTools.Method(typeof(GameSessionHandler), "LoadAbilitySelectScene"),
                AccessTools.Method(typeof(GameSessionHandler), "InstantlyLoadAbilitySelectScene"),
                AccessTools.Method(typeof(GameSessionHandler), "LeaveGame"),
            };
            foreach(MethodBase target in targets)
            {
                // GetPatchInfo gives null for a method nobody has patched, so the null check comes
                // first.
                Patches patches = Harmony.GetPatchInfo(target);
                Assert.True(patches != null && patches.Owners.Contains(Constants.ModId), target.DeclaringType.Name + "." + target.Name);
            }
            Assert.Contains(Constants.Banner, Game.StartLog);

            Host.CharacterSelect();
            Host.OnlineCharacterSelect(7, 7);
            Assert.Equal(1, Object.FindObjectsOfType<Image>().Count(i => i.name == "BoplBotl Online Bots Button"));
            Host.CharacterSelect();
            // The count is taken after character select has loaded a second time: four per-box
            // buttons.
            Assert.Equal(4, Object.FindObjectsOfType<Image>().Count(i => i.name == "BoplBotl Bot Button"));
        }
    }
}
