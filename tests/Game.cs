/*
 * Loads the plug-in and starts the game a single time, keeping what it logged in StartLog, and
 * puts shared static state back to a known start before each test. Every test class calls Reset
 * from its constructor, so bots, player lists, lobby slots, menu and lobby flags, recorded sounds,
 * ability count and Steam state are cleared between tests. Parallel runs are turned off because
 * all tests share these statics. Log is the one way tests read the plug-in's output: it redirects
 * Console.Out for the length of an action.
 */
using System;
using System.IO;
using System.Linq;
using BoplBotl.Example;
using Steamworks;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace BoplBotl.Tests
{
    // The plug-in is loaded once per run, as the loader does; each test starts from a clean match.
    internal static class Game
    {
        public static readonly string StartLog = Log(() =>
        {
            Host.LoadPlugin();
            Host.StartGame();
        });

        public static void Reset()
        {
            // A class without a static constructor only guarantees that its field initialisers run
            // before a static field is read, so reading StartLog here makes sure the plug-in is
            // loaded before anything is cleared.
            _ = StartLog;
            BotManager.RemoveAll();
            LobbyBots.RemoveFromPlayerList();
            PlayerHandler.Get().PlayerList().Clear();
            Array.Clear(LobbyBots.Slots);
            GameSession.inMenus = false;
            CharacterSelectHandler.startButtonAvailable = false;
            CharacterSelectHandler.allReadyForMoreThanOneFrame = false;
            GameLobby.isPlayingAReplay = false;
            // Also one of the ways out of a level that removes summoned bots; see
            // EachWayOutOfALevelRemovesTheSummonedBots.
            GameSessionHandler.LoadNextLevelScene();
            AudioManager.Get().played.Clear();
            // Two abilities per player is what LobbyTests expects a lobby bot to get, as two
            // Random entries.
            Settings.Current.NumberOfAbilities = 2;
            SteamManager.instance.connectedPlayers.Clear();
            SteamManager.instance.currentLobby = default;
            // No local user is set until a test assigns one, as OnlineTests does before acting as
            // the host or a client.
            SteamClient.SteamId = 0;
        }

        // What the plug-in logs while the action runs.
        public static string Log(Action action)
        {
            TextWriter console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                // Restored in finally, so a throwing action still gives the console back. The
                // exception then propagates and nothing is returned.
                Console.SetOut(console);
            }
            return log.ToString();
        }

        /// <summary>
        /// First throws if no slime has that player number, so a test fails at once when a bot did
        /// not spawn.
        /// </summary>
        public static SlimeController SlimeOf(int playerId) =>
            UnityEngine.Object.FindObjectsOfType<SlimeController>().First(s => s.playerNumber == playerId);

        public static void Tick(int ticks)
        {
            for(int i = 0; i < ticks; i++) Updater.TickSimulation();
        }
    }
}
