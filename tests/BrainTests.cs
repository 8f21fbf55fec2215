/*
 * Drives one lobby bot against a human and checks the inputs it writes: jumping between platforms,
 * which ability slot it presses and for how long, when it holds fire, and when it leaves its input
 * alone. Match and Spawn build the match, swap the bot slime's abilities for fresh instances and
 * tick twice so the bot's state is bound before any reading. Next advances the simulation by
 * exactly one tick and returns the bot's Player.Input, so every assertion counts ticks through it.
 * Hold is built on Next and measures when a slot is first pressed and how long it stays down.
 */
using System.Linq;
using BoplBotl.Example;
using BoplFixedMath;
using UnityEngine;
using Xunit;

namespace BoplBotl.Tests
{
    public class BrainTests
    {
        private Player _human;
        private Player _bot;
        private BotState _state;

        public BrainTests() { Game.Reset(); }

        // A human (team 0) and a lobby bot (team 1) carrying the given abilities, spawned on the level.
        private void Match(Vec2 humanAt, Vec2 botAt, params string[] botAbilities) =>
            Spawn(new[] { humanAt, botAt }, null, botAbilities);

        // As Match, with the bot's teammate at a third spawn point and more laid out on the level.
        private void Spawn(Vec2[] spawnPoints, System.Action addToLevel, params string[] botAbilities)
        {
            _human = Host.AddHuman(1, 0);
            LobbyBots.AddBots(PlayerHandler.Get().PlayerList(), 1, Host.Colors);
            // A third spawn point means a third player, so a human with id 3 joins team 1 as the
            // bot's teammate before anyone spawns.
            if(spawnPoints.Length > 2) Host.AddHuman(3, 1);
            _bot = PlayerHandler.Get().GetPlayer(2);
            GameSessionHandler level = Host.Level();
            // Runs after the level exists but before SpawnPlayers, so extra platforms are already
            // there when the players land.
            addToLevel?.Invoke();
            level.spawnPoints = spawnPoints;
            level.SpawnPlayers();
            LobbyBots.TryGet(2, out _state);
            // The bot's abilities are replaced by instances of the named prefabs, in the given
            // order, so slot 0 is the first name passed in.
            _state.Slime.abilities = botAbilities.Select(n =>
                FixTransform.InstantiateFixed(Host.Ability(n), Vec2.zero).GetComponent<AbilityMonoBehaviour>()).ToList();
            // Two ticks let the spawned slime and the bot's state settle before a test reads
            // anything.
            Game.Tick(2);
        }

        private Player.InputProfile Next()
        {
            Updater.TickSimulation();
            return _bot.Input;
        }

        private static bool Pressed(Player.InputProfile input, int slot) =>
            new[] { input.firstAbility, input.secondAbility, input.thirdAbility }[slot];

        // The ticks until the slot is pressed, and how many ticks it stays pressed.
        private (int Waited, int Held) Hold(int slot, int within)
        {
            // waited counts the ticks with the slot up, and the assertion fails once it reaches
            // within, so within 60 allows at most 59. held starts at 1 because the tick that ended
            // the first loop already had the slot pressed. The second loop also consumes the tick
            // on which the slot is released.
            int waited = 0;
            while(!Pressed(Next(), slot)) Assert.True(++waited < within, "slot " + slot + " never pressed");
            int held = 1;
            while(Pressed(Next(), slot)) held++;
            return (waited, held);
        }

        [Fact]
        public void ABotJumpsFromItsPlatformToTheTargetsPlatform()
        {
            Match(Host.V(-6, 2), Host.V(24, 8), "Teleport");
            // The bot at (24, 8) must start on the platform named Right; the loop below then gives
            // it up to 300 ticks to land on Middle.
            Assert.Equal("Right", _state.Physics.getAttachedGround().name);
            bool jumped = false;
            for(int i = 0; i < 300 && _state.Physics.getAttachedGround()?.name != "Middle"; i++)
            {
                jumped |= Next().jump;
            }
            Assert.True(jumped);
            Assert.Equal("Middle", _state.Physics.getAttachedGround()?.name);
        }

        [Fact]
        public void EscapeBeatsAttackBeatsSelfEachHeldForItsProfile()
        {
            // Waking the picker puts Bot-L into the ability list, which Host.Ability needs in
            // order to find it.
            Host.AbilityPicker();
            Match(Host.V(-3, 2), Host.V(2, 2), "Bow", "Bot-L", "Dash");
            // With Bow, Bot-L and Dash all ready, slot 2 (Dash) is the one pressed: after 57
            // ticks, held for 2.
            Assert.Equal((60 - 3, 2), Hold(2, 60));

            // Putting Dash on cooldown leaves the Bow in slot 0, pressed after 19 ticks and held
            // for 39.
            _state.Slime.abilityCooldownTimers[2] = Fix.One;
            Assert.Equal((19, 39), Hold(0, 30));

            // The profile is changed for the rest of the test and set back to 40 in finally, so a
            // failing assertion does not leave the longer hold behind.
            AbilityProfile bow = AbilityProfiles.For(_state.Slime.abilities[0]);
            bow.HoldTicks = 200;
            try
            {
                Assert.Equal(149, Hold(0, 30).Held);
            }
            finally
            {
                bow.HoldTicks = 40;
            }
            // With Dash and Bow both cooling down, only Bot-L in slot 1 is left, held for 2 ticks.
            _state.Slime.abilityCooldownTimers[0] = Fix.One;
            Assert.Equal(2, Hold(1, 30).Held);
        }

        [Fact]
        public void AttacksNeedASightLineThatNoTeammateStandsIn()
        {
            Match(Host.V(6, 2), Host.V(-6, 2), "Bow");
            GameObject wall = Host.Platform("Wall", 0, 4, 1, 3).gameObject;
            // Clearing the shot cooldown means only the wall between x -6 and x 6 can stop the
            // shot, so switching the wall off must let it fire on the very next tick.
            _state.ShotCooldownTicks = 0;
            Assert.False(Next().firstAbility);
            wall.SetActive(false);
            Assert.True(Next().firstAbility);

            Game.Reset();
            // The second round puts the teammate at (0, 2), between the bot and the human, with no
            // wall.
            Spawn(new[] { Host.V(6, 2), Host.V(-6, 2), Host.V(0, 2) }, null, "Bow");
            _state.ShotCooldownTicks = 0;
            Assert.False(Next().firstAbility);
            // Moving the teammate out of the line and ticking once clears the way. The cooldown is
            // cleared again so that only the sight line decides the next read.
            Game.SlimeOf(3).ReSpawn(Host.V(-24, 8));
            Game.Tick(1);
            _state.ShotCooldownTicks = 0;
            Assert.True(Next().firstAbility);
        }

        [Fact]
        public void WithNoRouteTheBotHeadsForAFarTargetAndJumpsWhenItIsHigh()
        {
            Match(Host.V(90, 22), Host.V(0, 2), "Teleport");
            // The platform is added after spawning, so no route reaches the human at (90, 22). On
            // the first tick the bot must jump and push towards +x.
            Host.Platform("Far", 90, 20, 5, 1);
            Player.InputProfile input = Next();
            Assert.True(input.jump);
            Assert.Equal(Player.InputProfile.JoyStickAngleByteFromVector(Host.V(1, 0)), input.joystickAngle);
        }

        [Fact]
        public void ARouteOverSeveralPlatformsStartsWithItsFirstJump()
        {
            StickyRoundedRectangle step = null, far = null, island = null;
            Spawn(new[] { Host.V(60, 8), Host.V(24, 8) }, () =>
            {
                step = Host.Platform("Step", 42, 6, 3, 1);
                far = Host.Platform("Far", 60, 6, 5, 1);
                island = Host.Platform("Island", 200, 6, 5, 1);
            }, "Teleport");
            StickyRoundedRectangle right = _state.Physics.getAttachedGround();

            // A route from Right to Far passes through Step, so Step is its first hop, while
            // Island at x 200 has no route at all.
            Assert.Same(step, Navigator.FirstJump(right, far, _state.Physics).To);
            Assert.Null(Navigator.FirstJump(right, island, _state.Physics));
            while(!Next().jump) Assert.True(_state.Physics.IsGrounded());
            Assert.Same(step, _state.AirGoal);
        }

        [Fact]
        public void AirborneNearTheWaterWithNoGoalABotHeadsBackToTheMiddle()
        {
            // Spawning the bot at (40, -7) puts it low with no goal. Its first input must push
            // towards -x.
            Match(Host.V(60, 30), Host.V(40, -7), "Teleport");
            Assert.Equal(Player.InputProfile.JoyStickAngleByteFromVector(Host.V(-1, 0)), Next().joystickAngle);
        }

        [Fact]
        public void ABotPushingWithoutMovingJumpsAfterTwentyTicks()
        {
            Match(Host.V(-8, 2), Host.V(6, 2), "Teleport");
            // The speed is zeroed once and one tick passes. ticks then counts the further Next
            // calls that did not jump, plus that first one, so the expected 20 means the jump
            // comes on the 21st tick; 40 caps the wait.
            _state.Physics.Speed = Fix.Zero;
            Next();
            int ticks = 1;
            while(!Next().jump) Assert.True(++ticks < 40);
            Assert.Equal(20, ticks);
        }

        [Fact]
        public void NothingIsWrittenInMenusWithoutPhysicsOrForADeadBotAndAnEndedGameReleasesInputs()
        {
            Match(Host.V(-8, 2), Host.V(6, 2), "Teleport");
            // Mark writes a profile with jump set. Unchanged ticks once and requires the jump
            // still to be there, which shows the bot wrote nothing on that tick.
            void Mark() => _bot.ForceSetInputProfile(false, false, true, true, true, true, 9, false, false, false, false);
            void Unchanged() { Mark(); Assert.True(Next().jump); }

            GameSession.inMenus = true;
            Unchanged();
            GameSession.inMenus = false;
            _bot.IsAlive = false;
            Unchanged();
            _bot.IsAlive = true;
            // Destroying only the slime's GameObject covers a bot whose Player is alive but whose
            // body is gone.
            Object.Destroy(_state.Slime.gameObject);
            Unchanged();

            // Once the winner triangle is active, the next tick must release every button and zero
            // the stick over the marked profile.
            GameSessionHandler.ActivateWinnerTriangle();
            Mark();
            Player.InputProfile released = Next();
            Assert.False(released.jump || released.firstAbility || released.secondAbility || released.thirdAbility);
            Assert.Equal(0, released.joystickAngle);

            // With the physics object destroyed, the marked profile must survive a tick in the
            // freshly loaded level.
            Object.Destroy(DetPhysics.Get().gameObject);
            GameSessionHandler.LoadNextLevelScene();
            Unchanged();
        }
    }
}
