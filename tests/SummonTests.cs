/*
 * Covers the Bot-L ability. The picker adds it as a copy of Teleport, and casting it summons a bot
 * on the caster's side with ids from 100, one live bot per owner. Sounds played for a summoned bot
 * are remapped to its owner's id, and every way out of a level removes the summoned bots. Cast
 * finds the Bot-L instance on a slime and enters it for a given caster, returning the log, so an
 * empty string means nothing was summoned. StartMatch wakes the picker first, because Host.Ability
 * can only find Bot-L once it is in the list.
 */
using System;
using System.Linq;
using BoplBotl.Example;
using BoplFixedMath;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace BoplBotl.Tests
{
    public class SummonTests
    {
        private Player _human;

        public SummonTests() { Game.Reset(); }

        // The picker wakes as if for the first time, with Bot-L not yet in the list.
        private static string WakePickerAfresh(NamedSpriteList list = null)
        {
            // The ref returned for the private static _added flag is assigned false, so the
            // patched Awake adds the entry again.
            AccessTools.StaticFieldRefAccess<bool>(typeof(AbilityGrid_Awake_Patch), "_added") = false;
            Host.Abilities.sprites.RemoveAll(s => s.name == "Bot-L");
            return Game.Log(() => Host.AbilityPicker(list));
        }

        // A match on the level where the human carries the given abilities.
        private SlimeController StartMatch(params string[] abilities)
        {
            Host.AbilityPicker();
            _human = Host.AddHuman(1, 0);
            foreach(string ability in abilities) _human.Abilities.Add(Host.Ability(ability));
            Host.Level().SpawnPlayers();
            return Game.SlimeOf(1);
        }

        private static string Cast(Player caster, SlimeController slime) => Game.Log(() =>
            slime.abilities.OfType<InstantAbility>().First(a => a.name.Contains("Bot-L"))
                .EnterAbility(new PlayerInfo { playerId = caster.Id, slimeController = slime, position = caster.Position }));

        [Fact]
        public void PickerOffersBotLAndCastingItSummonsABotOnTheCastersSide()
        {
            GameObject teleport = Host.Ability("Teleport");
            // The listener on Teleport lets the test show that the copy keeps none of Teleport's
            // listeners.
            teleport.GetComponent<InstantAbility>().funcOnEnter.AddListener(() => { });
            Assert.Contains("Added Bot-L (copied from Teleport)", WakePickerAfresh());
            NamedSprite entry = Host.Abilities.sprites.Single(s => s.name == "Bot-L");
            var prefab = entry.associatedGameObject.GetComponent<InstantAbility>();
            Assert.Equal("Bot-L", entry.associatedGameObject.name);
            Assert.Equal((Fix)15L, prefab.cooldown);
            Assert.Equal(0, prefab.funcOnEnter.ListenerCount);
            Sprite teleportIcon = Host.Abilities.sprites.Single(s => s.name == "Teleport").sprite;
            // The icon must have the same world width as Teleport's: pixel width divided by pixels
            // per unit.
            Assert.Equal(teleportIcon.rect.width / teleportIcon.pixelsPerUnit, entry.sprite.rect.width / entry.sprite.pixelsPerUnit, 4);

            SlimeController humanSlime = StartMatch("Bot-L", "Dash");
            Assert.True(entry.associatedGameObject != null);
            Game.Tick(1);
            // The tick before casting lets the spawned match settle. The first summon takes id
            // 100.
            Assert.Contains("Player 1 summoned blob 100", Cast(_human, humanSlime));

            Player bot = PlayerHandler.Get().GetPlayer(100);
            Assert.Equal(_human.Team, bot.Team);
            Assert.Same(_human.Color, bot.Color);
            // The bot copies its owner's other abilities but not Bot-L itself, so it gets only
            // Dash. It appears 3 units above the caster.
            Assert.Equal(new[] { "Dash" }, bot.Abilities.Select(a => a.name));
            SlimeController slime = Game.SlimeOf(100);
            Assert.Equal(_human.Position + Host.V(0, 3), slime.GetComponent<FixTransform>().position);
            Assert.Equal(new[] { "Dash(Clone)" }, slime.abilities.Select(a => a.name));
            Assert.Equal(3, slime.AbilityReadyIndicators.Length);
            // The three indicators take team 0's fill colour from the revive effect and follow the
            // bot's transform.
            Color teamFill = humanSlime.GetPlayerCollision().reviveEffectPrefab.teamColors.teamColors[0].fill;
            Assert.All(slime.AbilityReadyIndicators, i => Assert.Equal(teamFill, i.color));
            Assert.All(slime.AbilityReadyIndicators, i => Assert.Same(slime.transform, i.GetComponent<FollowTransform>().Leader));
            Assert.Same(Host.Abilities.sprites.Single(s => s.name == "Dash").sprite, slime.AbilityReadyIndicators[0].sprite);

            LobbyBots.AddBots(PlayerHandler.Get().PlayerList(), 1, Host.Colors);
            // A lobby bot is added too. NumberOfPlayers counts the human and that bot, but not the
            // summoned bot 100.
            Assert.Equal(2, PlayerHandler.Get().NumberOfPlayers());
            AudioManager.Get().Play("hit100");
            // A sound named with a summoned id is played under its owner's id: hit100 becomes
            // hit1.
            Assert.Equal("hit1", AudioManager.Get().played.Last());

            Assert.Contains("Removed 1 blob(s)", Game.Log(GameSessionHandler.ActivateWinnerTriangle));
            Assert.Null(PlayerHandler.Get().GetPlayer(100));
            // == is used because a destroyed Unity object compares equal to null while the
            // reference stays; Assert.Null would see a live reference.
            Assert.True(slime == null);
            Assert.All(slime.AbilityReadyIndicators, i => Assert.True(i == null));
            GameSessionHandler.LoadNextLevelScene();
            // After the next level loads, summoning works again and can hand out id 100 once more.
            Assert.Contains("summoned blob 100", Cast(_human, humanSlime));
        }

        [Fact]
        public void WakingAgainAddsNoSecondEntryAndAListWithoutTeleportAddsNone()
        {
            var list = new NamedSpriteList();
            list.sprites.Add(Host.Abilities.sprites.First(s => s.name == "Bow"));
            // A list without Teleport gets no Bot-L and stays at its single Bow entry.
            Assert.Contains("Couldn't find teleport in the ability list", WakePickerAfresh(list));
            Assert.Single(list.sprites);

            Host.AbilityPicker();
            // Waking twice more still leaves one Bot-L entry, because the patch's flag is not
            // reset here.
            Host.AbilityPicker();
            Assert.Single(Host.Abilities.sprites, s => s.name == "Bot-L");
        }

        [Fact]
        public void OneLiveBotPerOwnerAndNoneOnceTheGameHasEnded()
        {
            Host.AbilityPicker();
            Player other = Host.AddHuman(2, 1);
            other.Abilities.Add(Host.Ability("Bot-L"));
            SlimeController slime = StartMatch("Bot-L");
            SlimeController otherSlime = Game.SlimeOf(2);

            Assert.Contains("blob 100", Cast(_human, slime));
            // While bot 100 lives, a second cast by the same owner summons nothing.
            Assert.Equal("", Cast(_human, slime));
            Assert.Contains("Player 2 summoned blob 101", Cast(other, otherSlime));
            PlayerHandler.Get().GetPlayer(100).IsAlive = false;
            // Once bot 100 is dead, the owner may summon again, and the next free id is 102.
            Assert.Contains("Player 1 summoned blob 102", Cast(_human, slime));
            // Bot 102 casting as the caster summons nothing.
            Assert.Equal("", Cast(PlayerHandler.Get().GetPlayer(102), slime));

            GameSessionHandler.ActivateWinnerTriangle();
            Assert.Equal("", Cast(_human, slime));
        }

        [Fact]
        public void AnOwnerWithNothingElseToCopyGivesItsBotTheBow()
        {
            SlimeController slime = StartMatch("Bot-L");
            Cast(_human, slime);
            // With only Bot-L to copy, the bot is given the Bow.
            Assert.Equal(new[] { "Bow" }, PlayerHandler.Get().GetPlayer(100).Abilities.Select(a => a.name));
        }

        [Fact]
        public void OnlySoundsEndingInASummonedBotsIdAreRemapped()
        {
            SlimeController slime = StartMatch("Bot-L");
            Cast(_human, slime);
            foreach(string name in new[] { "jump100", "jump7", "jump", "" }) AudioManager.Get().Play(name, 1f, 1.2f);
            // Only a trailing 100, a summoned id, is remapped. jump7, a name with no digits and
            // the empty name pass through unchanged.
            Assert.Equal(new[] { "jump1", "jump7", "jump", "" }, AudioManager.Get().played);
        }

        [Fact]
        public void EachWayOutOfALevelRemovesTheSummonedBots()
        {
            SlimeController slime = StartMatch("Bot-L", "Dash");
            Action[] waysOut =
            {
                GameSessionHandler.LoadNextLevelScene, GameSessionHandler.LoadAbilitySelectScene,
                GameSessionHandler.InstantlyLoadAbilitySelectScene, GameSessionHandler.LeaveGame,
                GameSessionHandler.ActivateWinnerTriangle,
            };
            foreach(Action wayOut in waysOut)
            {
                // The cast is repeated for each way out, and the new bot is id 100 each time,
                // since the one before it was removed.
                Cast(_human, slime);
                SlimeController bot = Game.SlimeOf(100);
                AbilityMonoBehaviour ability = bot.abilities[0];
                Assert.Contains("Removed 1 blob(s)", Game.Log(wayOut));
                // Both the bot and its ability instance must be destroyed, leaving only human 1 in
                // the player list.
                Assert.True(bot == null && ability == null);
                Assert.Equal(new[] { 1 }, PlayerHandler.Get().PlayerList().Select(p => p.Id));
            }
        }
    }
}
