/*
 * Tests the online lobby's BOTS button: the host sets a bot count that is kept in the lobby's
 * "BoplBotl.Bots" data, clients only read it, and starting the game adds that many bots. The count
 * is clamped to the free player slots, bad data reads as 0, and bots survive level loads but not a
 * return to the previous choices. SteamClient.SteamId picks whose view each step is seen from:
 * Lobby builds lobby 55 owned by HostId, and ClickAsSeenBy clicks as the given user. A frame runs
 * after each change, so the button's label and state catch up.
 */
using System.Collections.Generic;
using System.Linq;
using BoplBotl.Example;
using Steamworks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace BoplBotl.Tests
{
    public class OnlineTests
    {
        private const ulong LobbyId = 55, HostId = 7, ClientId = 8;

        public OnlineTests() { Game.Reset(); }

        private static Image Button() => Object.FindObjectsOfType<Image>().Single(i => i.name == "BoplBotl Online Bots Button");

        private static string Label() => Host.Label(Button());

        private static CharacterSelectHandler_online Lobby(ulong localUser)
        {
            SteamClient.SteamId = localUser;
            CharacterSelectHandler_online handler = Host.OnlineCharacterSelect(LobbyId, HostId);
            Engine.RunFrame(1f / 60f);
            return handler;
        }

        private static void ClickAsSeenBy(ulong localUser)
        {
            SteamClient.SteamId = localUser;
            EventSystem.current.Click(Host.ScreenCentre(Button()));
            Engine.RunFrame(1f / 60f);
        }

        [Fact]
        public void TheHostsCountIsReadByClientsAndThatManyBotsJoin()
        {
            Lobby(HostId);
            OnlineBots.SetCount(0);
            ClickAsSeenBy(HostId);
            ClickAsSeenBy(HostId);
            Assert.Equal("BOTS: 2", Label());
            Assert.Equal(new[] { "accept", "accept" }, AudioManager.Get().played);

            // A client's click changes nothing and makes no sound. Its label marks the count as
            // chosen by the host.
            ClickAsSeenBy(ClientId);
            Assert.Equal(2, OnlineBots.Count);
            Assert.Equal("BOTS: 2 (HOST PICKS)", Label());
            Assert.Equal(2, AudioManager.Get().played.Count);

            Host.AddHuman(1, 0);
            Host.AddHuman(2, 1);
            // Two humans plus the host's count of 2 make players 1 to 4.
            CharacterSelectHandler_online.ForceStartGame(Host.Colors);
            Assert.Equal(new[] { 1, 2, 3, 4 }, PlayerHandler.Get().PlayerList().Select(p => p.Id));
        }

        [Fact]
        public void TheCountCyclesWithinTheFreeSlotsAndBadDataReadsZero()
        {
            Lobby(HostId);
            OnlineBots.SetCount(0);
            var counts = new List<int>();
            for(int i = 0; i < 4; i++)
            {
                ClickAsSeenBy(HostId);
                counts.Add(OnlineBots.Count);
            }
            // With only the host in the lobby, three slots are free. The count goes 1, 2, 3 and
            // then wraps to 0 with a decline sound.
            Assert.Equal(new[] { 1, 2, 3, 0 }, counts);
            Assert.Equal("decline", AudioManager.Get().played.Last());

            OnlineBots.SetCount(3);
            SteamManager.instance.connectedPlayers.AddRange(new SteamId[] { 9, 10 });
            Engine.RunFrame(1f / 60f);
            // Two more connected players leave 4 − 1 − 2 = 1 free slot, so after a frame the
            // stored 3 is cut down to 1.
            Assert.Equal(1, OnlineBots.Count);

            // Text that is not a number, 4 and -1 all read as 0. Asking to set 5 stores "0".
            foreach(string data in new[] { "x", "4", "-1" })
            {
                SteamManager.instance.currentLobby.SetData("BoplBotl.Bots", data);
                Assert.Equal(0, OnlineBots.Count);
            }
            OnlineBots.SetCount(5);
            Assert.Equal("0", SteamManager.instance.currentLobby.GetData("BoplBotl.Bots"));
            // A different lobby object holds no count, so it reads 0.
            SteamManager.instance.currentLobby = new Lobby(56, HostId);
            Assert.Equal(0, OnlineBots.Count);

            // With no lobby at all, the button is disabled.
            SteamManager.instance.currentLobby = default;
            Engine.RunFrame(1f / 60f);
            Assert.False(Button().enabled);
        }

        [Fact]
        public void StartUsesTheHandlersColoursAndTheBotsStayOverLevelChanges()
        {
            CharacterSelectHandler_online handler = Lobby(HostId);
            OnlineBots.SetCount(2);
            // Gives the handler colours of its own. ForceStartGame is passed null below, so the
            // bots must take their colour from here.
            handler.playerColors = new PlayerColors { playerColors = Host.Colors.playerColors.Select(c => new PlayerColor { playerMaterial = new Material("Own") }).ToArray() };
            Host.AddHuman(1, 0);
            // While a replay plays, no bots are added.
            GameLobby.isPlayingAReplay = true;
            CharacterSelectHandler_online.ForceStartGame(null);
            Assert.Single(PlayerHandler.Get().PlayerList());
            GameLobby.isPlayingAReplay = false;
            CharacterSelectHandler_online.ForceStartGame(null);
            Assert.Equal("Own", PlayerHandler.Get().GetPlayer(3).Color.name);

            var duringLoad = new List<int>();
            // Records the player ids at the moment the next scene finishes loading. Only human 1
            // must be present then, and bots 2 and 3 must be back once the load returns.
            UnityAction<Scene, LoadSceneMode> record = (scene, mode) => duringLoad.AddRange(PlayerHandler.Get().PlayerList().Select(p => p.Id));
            SceneManager.sceneLoaded += record;
            try
            {
                SteamManager.instance.ForceLoadNextLevel();
            }
            finally
            {
                SceneManager.sceneLoaded -= record;
            }
            Assert.Equal(new[] { 1 }, duringLoad);
            Assert.Equal(new[] { 1, 2, 3 }, PlayerHandler.Get().PlayerList().Select(p => p.Id));

            Lobby(HostId).LoadPreviousChoices();
            Assert.Single(PlayerHandler.Get().PlayerList());
        }

        [Fact]
        public void TheButtonSitsUnderFindPlayersAndAHandlerWithoutItGetsNone()
        {
            CharacterSelectHandler_online handler = Lobby(HostId);
            Vector3[] find = Host.Corners(handler.findPlayersBorder);
            Vector3[] button = Host.Corners(Button());
            // The button is 270 wide and 48 high, and its top sits 9.6 below the bottom of the
            // FIND PLAYERS border.
            Assert.Equal(270f, button[3].x - button[0].x, 3);
            Assert.Equal(48f, button[1].y - button[0].y, 3);
            Assert.Equal(find[0].y - 9.6f, button[1].y, 3);

            Object.Destroy(Button().gameObject);
            // Without a FIND PLAYERS border, the scene hook logs and makes no button.
            handler.findPlayersBorder = null;
            string log = Game.Log(() => OnlineBotButton.OnSceneLoaded(new Scene { name = "ChSelect_online" }, LoadSceneMode.Single));
            Assert.Contains("Couldn't find the online FIND PLAYERS button, no BOTS button", log);
            Assert.DoesNotContain(Object.FindObjectsOfType<Image>(), i => i.name == "BoplBotl Online Bots Button");
        }
    }
}
