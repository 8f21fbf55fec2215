/*
 * Exercises the per-box bot button on the character-select screen: where it is laid out, how
 * clicks toggle LobbyBots.Slots with sounds, how it hides and recolours with its JOIN button, and
 * which bots starting the game adds. Engine.RunFrame must run after each setup change, because the
 * buttons update their layout, visibility and colour on a frame. Clicks and pointer moves go
 * through EventSystem.current at a button's screen centre. Start sets both flags that a start
 * needs before calling TryStartGame_inner.
 */
using System.Linq;
using BoplBotl.Example;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace BoplBotl.Tests
{
    public class LobbyTests
    {
        private const float Frame = 1f / 60f;

        public LobbyTests() { Game.Reset(); }

        private static Image[] Buttons() => Object.FindObjectsOfType<Image>()
            .Where(i => i.name == "BoplBotl Bot Button").OrderBy(i => i.transform.position.x).ToArray();

        private static void Start(CharacterSelectHandler select)
        {
            CharacterSelectHandler.startButtonAvailable = true;
            CharacterSelectHandler.allReadyForMoreThanOneFrame = true;
            select.TryStartGame_inner();
        }

        [Fact]
        public void ABoxsBotJoinsTheMatchIsDrivenAndLeavesWithThePreviousChoices()
        {
            CharacterSelectHandler select = Host.CharacterSelect(0);
            Engine.RunFrame(Frame);
            Image button = Buttons()[1];
            EventSystem.current.Click(Host.ScreenCentre(button));
            // One click turns box 1's bot on, shown by the label and an accept sound.
            Assert.Equal("BOT: ON", Host.Label(button));
            Assert.Equal("accept", AudioManager.Get().played.Last());

            Host.AddHuman(1, 0);
            // With human 1 on team 0, starting adds the bot as player 2 on team 1, with colour 1
            // and two Random abilities to match Reset's ability count.
            Assert.Contains("Added bot player 2 (team 1)", Game.Log(() => Start(select)));
            Player bot = PlayerHandler.Get().GetPlayer(2);
            Assert.Same(Host.Colors.playerColors[1].playerMaterial, bot.Color);
            Assert.Equal(new[] { "Random", "Random" }, bot.Abilities.Select(a => a.name));

            Host.Level().SpawnPlayers();
            Assert.True(LobbyBots.TryGet(2, out BotState state));
            Assert.Same(Game.SlimeOf(2), state.Slime);
            // Three ticks after spawning, the bot must be steering, shown by a non-zero stick
            // angle.
            Game.Tick(3);
            Assert.NotEqual(0, bot.Input.joystickAngle);

            // Going back to the previous choices must drop the bot and leave only human 1.
            select.LoadPreviousChoices();
            Assert.Equal(new[] { 1 }, PlayerHandler.Get().PlayerList().Select(p => p.Id));
        }

        [Fact]
        public void TheButtonSitsUnderItsJoinButtonOnScreenAndOnlyBoxesWithOneGetIt()
        {
            CharacterSelectHandler select = Host.CharacterSelect();
            Engine.RunFrame(Frame);
            Vector3[] join = Host.Corners(select.characterSelectBoxes[1].joinColor.transform);
            Vector3[] button = Host.Corners(Buttons()[1]);
            // Corners run bottom-left, top-left, top-right, bottom-right. So 3 minus 0 is the
            // width (160), 1 minus 0 is the height (40), and the button's top sits 4 below the
            // JOIN button's bottom, centred under it.
            Assert.Equal(160f, button[3].x - button[0].x, 3);
            Assert.Equal(40f, button[1].y - button[0].y, 3);
            Assert.Equal(join[0].y - 4f, button[1].y, 3);
            Assert.Equal((join[0].x + join[3].x) / 2, (button[0].x + button[3].x) / 2, 3);

            // Moving the box and running a frame must move the button with it; its bottom edge
            // then lands at y 8.
            select.characterSelectBoxes[1].transform.position = new Vector3(720f, 220f, 0f);
            Engine.RunFrame(Frame);
            Assert.Equal(8f, Host.Corners(Buttons()[1])[0].y, 3);

            foreach(Image old in Buttons()) Object.Destroy(old.gameObject);
            select.characterSelectBoxes[2].joinColor = null;
            // Only the character-select scene makes buttons. Of its four boxes, box 2 has no JOIN
            // button and is logged, so 3 buttons exist, and loading the level scene adds none.
            string log = Game.Log(() => BotButton.OnSceneLoaded(new Scene { name = "CharacterSelect" }, LoadSceneMode.Single));
            Assert.Contains("Couldn't find box 2's JOIN button, no bot button for it", log);
            BotButton.OnSceneLoaded(new Scene { name = "Level" }, LoadSceneMode.Single);
            Assert.Equal(3, Buttons().Length);
        }

        [Fact]
        public void AHiddenButtonTurnsItsBotOffAndTheColoursFollowTheJoinButton()
        {
            CharacterSelectHandler select = Host.CharacterSelect();
            Engine.RunFrame(Frame);
            Image button = Buttons()[1];
            Vector2 centre = Host.ScreenCentre(button);
            EventSystem.current.Click(centre);
            // The pointer is moved away first, so that hover colouring plays no part in the hidden
            // state.
            EventSystem.current.MovePointer(Vector2.zero);
            // Any menu state other than IN_SLOT hides the button. After a frame, the slot must be
            // off and the button disabled.
            select.characterSelectBoxes[1].menuState = (CharSelectMenu)1;
            Engine.RunFrame(Frame);
            Assert.False(LobbyBots.Slots[1] || button.enabled);
            // A click on the hidden button changes nothing and plays no sound, so the only sound
            // so far is the first accept.
            EventSystem.current.Click(centre);
            Assert.False(LobbyBots.Slots[1]);
            Assert.Equal(new[] { "accept" }, AudioManager.Get().played);

            select.characterSelectBoxes[1].menuState = CharSelectMenu.IN_SLOT;
            Engine.RunFrame(Frame);
            var join = select.characterSelectBoxes[1].joinColor.GetComponent<CharSelectClickToJoin>();
            Assert.Equal(join.baseColor, button.color);
            Assert.Equal("+ ADD BOT", Host.Label(button));
            EventSystem.current.MovePointer(centre);
            // Hovering for 0.05 s must carry the colour halfway from base to hover. Colours are
            // compared by their ToString text, not by exact floats.
            Engine.RunFrame(0.05f);
            Assert.Equal(Color.Lerp(join.baseColor, join.hoverColor, 0.5f).ToString(), button.color.ToString());
            EventSystem.current.Click(centre);
            // The click turns the bot on, and the button shows orange lightened one eighth towards
            // white.
            Assert.Equal(Color.Lerp(select.orange, Color.white, 0.125f).ToString(), button.color.ToString());
            EventSystem.current.Click(centre);
            Assert.False(LobbyBots.Slots[1]);
            Assert.Equal("decline", AudioManager.Get().played.Last());
        }

        [Fact]
        public void StartingAddsBotsOnlyWhenReadyAndForBoxesOnAndInSlot()
        {
            CharacterSelectHandler select = Host.CharacterSelect();
            Host.AddHuman(1, 0);
            LobbyBots.Slots[1] = LobbyBots.Slots[2] = true;
            CharacterSelectHandler.startButtonAvailable = true;
            select.TryStartGame_inner();
            // Only startButtonAvailable is set here. Without allReadyForMoreThanOneFrame no bot is
            // added, and only the human remains.
            Assert.Single(PlayerHandler.Get().PlayerList());

            // Box 2 leaves its slot, so the full start adds only box 1's bot, as player 2.
            select.characterSelectBoxes[2].menuState = (CharSelectMenu)1;
            Start(select);
            Assert.Equal(new[] { 1, 2 }, PlayerHandler.Get().PlayerList().Select(p => p.Id));
        }

        [Fact]
        public void BotsTakeFreeTeamsAndColoursUpToFourPlayersEachWithRandom()
        {
            var players = PlayerHandler.Get().PlayerList();
            Host.AddHuman(1, 0);
            // Human 2 takes team 2 and colour 1. The bots then get the free teams 1 and 3 and
            // colours 2 and 3.
            Host.AddHuman(2, 2).Color = Host.Colors.playerColors[1].playerMaterial;
            Settings.Current.NumberOfAbilities = 0;
            // Three bots are asked for, but only ids 3 and 4 are added, because four players is
            // the cap.
            LobbyBots.AddBots(players, 3, Host.Colors);
            Assert.Equal(new[] { 0, 2, 1, 3 }, players.Select(p => p.Team));
            Assert.Equal(new[] { 3, 4 }, LobbyBots.Ids);
            Assert.Same(Host.Colors.playerColors[2].playerMaterial, players[2].Color);
            Assert.Same(Host.Colors.playerColors[3].playerMaterial, players[3].Color);
            // Even with the ability count set to 0, each bot still gets one Random ability.
            Assert.Single(players[2].Abilities);

            LobbyBots.RemoveFromPlayerList();
            NamedSprite random = Host.Abilities.sprites.Single(s => s.name == "Random");
            // Without a Random entry no bot is added. The entry is put back in finally because the
            // ability list outlives this test.
            Host.Abilities.sprites.Remove(random);
            try
            {
                Assert.Contains("Couldn't find the Random ability, no bots added", Game.Log(() => LobbyBots.AddBots(players, 1, Host.Colors)));
                Assert.Equal(2, players.Count);
            }
            finally
            {
                Host.Abilities.sprites.Add(random);
            }
        }
    }
}
