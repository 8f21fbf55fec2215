using HarmonyLib;
using UnityEngine;
using System.Collections.Generic;

namespace BoplBotl
{
    // Bots toggled on the character select screen, each a player the game spawns like any other rather than one the mod's ability summons.
    internal static class LobbyBots
    {
        // One toggle per character select box
        public static readonly bool[] Slots = new bool[4];

        // Player ids of the lobby bots in the current match.
        public static readonly List<int> Ids = new List<int>();

        // Each lobby bot's state, keyed by player id.
        private static readonly Dictionary<int, BotState> States = new Dictionary<int, BotState>();

        // Lobby bots taken out of the player list, kept to be put back.
        private static readonly List<Player> Stashed = new List<Player>();

        /// <summary>
        /// Goes by the current match's ids, which change whenever bots are added or cleared.
        /// </summary>
        public static bool IsLobbyBot(int playerId)
        {
            return Ids.Contains(playerId);
        }

        public static bool TryGet(int playerId, out BotState state)
        {
            return States.TryGetValue(playerId, out state);
        }

        // Adds a bot for every toggled box that still shows its button.
        public static void AddToMatch(CharacterSelectHandler handler, List<Player> players)
        {
            int count = 0;
            for(int i = 0; i < handler.characterSelectBoxes.Length && i < Slots.Length; i++)
            {
                // A toggled box whose menu isn't in its slot adds no bot.
                if(!Slots[i] || handler.characterSelectBoxes[i].menuState != CharSelectMenu.IN_SLOT)
                {
                    continue;
                }
                count++;
            }
            // Reads a private field; when it is null, AddBots adds nothing.
            var colors = Traverse.Create(handler).Field("playerColors").GetValue<PlayerColors>();
            AddBots(players, count, colors);
        }

        // Adds bots on free teams and colours, up to four players in all, each carrying the Random ability.
        public static void AddBots(List<Player> players, int count, PlayerColors colors)
        {
            // The previous match's ids and states are cleared even when no bot gets added.
            Ids.Clear();
            States.Clear();
            if(count <= 0 || colors == null)
            {
                return;
            }
            NamedSpriteList list = SteamManager.instance.abilityIcons;
            int random = list.sprites.FindIndex(s => s.name != null && s.name.ToLower() == "random");
            if(random < 0)
            {
                Plugin.Log.LogError("Couldn't find the Random ability, no bots added");
                return;
            }
            NamedSprite randomAbility = list.sprites[random];
            // With no settings, each bot carries one ability.
            int numberOfAbilities = Settings.Get() != null ? Settings.Get().NumberOfAbilities : 1;

            // Each bot carries however many of its own powers the setting gives a real player.
            for(int i = 0; i < count && players.Count < 4; i++)
            {
                // With two players already in the list, the next bot gets id 3.
                int id = players.Count + 1;
                Player player = new Player(id, FreeTeam(players))
                {
                    Color = colors.playerColors[FreeColor(players, colors)].playerMaterial,
                    UsesKeyboardAndMouse = false,
                    IsLocalPlayer = false,
                    CanUseAbilities = true,
                    Abilities = new List<GameObject>(),
                    AbilityIcons = new List<Sprite>()
                };
                // At least one ability, even when the setting is zero.
                for(int a = 0; a < Mathf.Max(1, numberOfAbilities); a++)
                {
                    player.Abilities.Add(randomAbility.associatedGameObject);
                    player.AbilityIcons.Add(randomAbility.sprite);
                }
                players.Add(player);
                Ids.Add(id);
                Plugin.Log.LogInfo($"Added bot player {id} (team {player.Team})");
            }
        }

        // Makes a fresh state for each lobby bot's slime.
        public static void OnPlayersSpawned(SlimeController[] slimes)
        {
            // States are cleared on every spawn, so each level starts every lobby bot fresh.
            States.Clear();
            if(Ids.Count == 0 || slimes == null)
            {
                return;
            }
            for(int i = 0; i < slimes.Length; i++)
            {
                SlimeController slime = slimes[i];
                if(slime == null || !IsLobbyBot(slime.playerNumber))
                {
                    continue;
                }
                States[slime.playerNumber] = new BotState
                {
                    OwnerId = slime.playerNumber,
                    Slime = slime,
                    Body = slime.GetComponent<PlayerBody>(),
                    Physics = slime.GetComponent<PlayerPhysics>(),
                    ShotCooldownTicks = 60
                };
            }
        }

        // Clears every lobby bot's input so none stays held.
        public static void ReleaseInputs()
        {
            for(int i = 0; i < Ids.Count; i++)
            {
                // An id with no matching player is skipped.
                PlayerHandler.Get().GetPlayer(Ids[i])?.ForceSetInputProfile(false, false, false, false, false, false, 0, false, false, false, false);
            }
        }

        // The mod's extra players were added to the match's own list, pull them out before anything takes that list for a summary
        public static void RemoveFromPlayerList()
        {
            if(Ids.Count == 0)
            {
                return;
            }
            // The removal runs before the ids are cleared, since IsLobbyBot reads them.
            PlayerHandler.Get().PlayerList()?.RemoveAll(p => IsLobbyBot(p.Id));
            Ids.Clear();
            States.Clear();
        }

        // The smallest team no player is on, spreading bots out rather than everyone landing on one team.
        private static int FreeTeam(List<Player> players)
        {
            for(int team = 0; team < 4; team++)
            {
                if(!players.Exists(p => p.Team == team))
                {
                    return team;
                }
            }
            // When all four teams are taken, the bot joins team 3.
            return 3;
        }

        // Takes the lobby bots out of the player list, keeping them to put back later.
        public static void StashForNextLevel()
        {
            Stashed.Clear();
            var list = PlayerHandler.Get().PlayerList();
            if(list == null || Ids.Count == 0)
            {
                return;
            }
            // Walking backwards keeps RemoveAt from shifting entries not yet visited, and
            // inserting at the front keeps the stashed bots in list order.
            for(int i = list.Count - 1; i >= 0; i--)
            {
                if(!IsLobbyBot(list[i].Id))
                {
                    continue;
                }
                Stashed.Insert(0, list[i]);
                list.RemoveAt(i);
            }
        }

        public static void RestoreAfterNextLevel()
        {
            var list = PlayerHandler.Get().PlayerList();
            if(list == null || Stashed.Count == 0)
            {
                return;
            }
            // The bots go back at the end of the list, not at their old positions.
            list.AddRange(Stashed);
            Stashed.Clear();
        }

        // The first colour no player has.
        private static int FreeColor(List<Player> players, PlayerColors colors)
        {
            for(int i = 0; i < colors.playerColors.Length; i++)
            {
                var material = colors.playerColors[i].playerMaterial;
                if(!players.Exists(p => p.Color == material))
                {
                    return i;
                }
            }
            // When every colour is taken, the first one is reused.
            return 0;
        }
    }

    // Adds the toggled bots to the match's players once the game starts.
    [HarmonyPatch(typeof(CharacterSelectHandler), nameof(CharacterSelectHandler.TryStartGame_inner))]
    internal static class CharacterSelectHandler_TryStartGame_Patch
    {
        // The handler's flag that everyone has been ready for more than one frame.
        private static readonly AccessTools.FieldRef<bool> AllReady = AccessTools.StaticFieldRefAccess<bool>(AccessTools.Field(typeof(CharacterSelectHandler), "allReadyForMoreThanOneFrame"));
        /// <summary>
        /// The start condition is captured before the method runs; the postfix adds bots only when
        /// it held on entry.
        /// </summary>
        public static void Prefix(out bool __state)
        {
            __state = CharacterSelectHandler.startButtonAvailable && AllReady();
        }

        public static void Postfix(CharacterSelectHandler __instance, bool __state)
        {
            if(__state)
            {
                LobbyBots.AddToMatch(__instance, PlayerHandler.Get().PlayerList());
            }
        }
    }

    // Returning to the earlier choices takes the lobby bots back out of the player list.
    [HarmonyPatch(typeof(CharacterSelectHandler), nameof(CharacterSelectHandler.LoadPreviousChoices))]
    internal static class CharacterSelectHandler_LoadPreviousChoices_Patch
    {
        public static void Prefix()
        {
            LobbyBots.RemoveFromPlayerList();
        }
    }

    // Gives each lobby bot's slime a fresh state once a level's players have spawned.
    [HarmonyPatch(typeof(GameSessionHandler), "SpawnPlayers")]
    internal static class GameSessionHandler_SpawnPlayers_Patch
    {
        /// <summary>
        /// Reads the handler's private slime array; OnPlayersSpawned accepts null.
        /// </summary>
        private static readonly AccessTools.FieldRef<GameSessionHandler, SlimeController[]> Slimes = AccessTools.FieldRefAccess<GameSessionHandler, SlimeController[]>("slimeControllers");
        public static void Postfix(GameSessionHandler __instance)
        {
            LobbyBots.OnPlayersSpawned(Slimes(__instance));
        }
    }
}
