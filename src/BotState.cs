using System.Collections.Generic;
using UnityEngine;
using BoplFixedMath;

namespace BoplBotl
{
    // What a bot remembers between frames.
    internal class BotState
    {
        // The player whose ability summoned it; a lobby bot is its own owner.
        public int OwnerId;

        // The ability slot it's using and how long it has used it.
        public int ActiveSlot = -1;
        /// <summary>
        /// Counted in ticks, like the other counters here.
        /// </summary>
        public int ActiveTicks;

        // The slime it drives and its parts.
        public SlimeController Slime;
        public PlayerBody Body;
        public PlayerPhysics Physics;

        public AbilityProfile ActiveProfile;

        /// <summary>
        /// Ticks left before the bot may shoot again; a new bot starts at 60.
        /// </summary>
        public int ShotCooldownTicks;

        public int JumpCooldownTicks;

        public int StuckTicks;
        public StickyRoundedRectangle AirGoal;
        public int CircleDir;
        public StickyRoundedRectangle CirclePlatform;
        public Vec2 CircleGoal;

        public Vec2 LastPos;
    }

    // Bots summoned by the mod's ability: each is a new Player with its own slime, carrying copies of its summoner's abilities.
    internal static class BotManager
    {
        // Well above the ids of the match's own players.
        private const int FirstBotId = 100;

        // Bots appear this far above their summoner.
        private static readonly Vec2 SpawnOffset = new Vec2(Fix.Zero, (Fix)3);
        /// <summary>
        /// Only summoned bots are kept here; the lobby bots have their own table.
        /// </summary>
        private static readonly Dictionary<int, BotState> Bots = new Dictionary<int, BotState>();
        public static readonly List<int> BotIds = new List<int>();
        /// <summary>
        /// Ids only grow during a match and go back to 100 when all bots are removed.
        /// </summary>
        private static int _nextId = FirstBotId;

        public static bool IsBot(int playerId)
        {
            return Bots.ContainsKey(playerId);
        }

        public static bool TryGet(int playerId, out BotState state)
        {
            return Bots.TryGetValue(playerId, out state);
        }

        // How many of the given players are bots.
        public static int CountBotsIn(List<Player> players)
        {
            int count = 0;
            for(int i = 0; i < players.Count; i++)
            {
                if(IsBot(players[i].Id))
                {
                    count++;
                }
            }
            return count;
        }

        // Spawns a bot for the player who used the ability, unless that player already has a live one or the game has ended.
        public static void Summon(PlayerInfo info)
        {
            Player owner = PlayerHandler.Get().GetPlayer(info.playerId);
            SlimeController ownerSlime = info.slimeController;
            // A bot can't summon a bot of its own, and an owner without a slime is ignored.
            if(owner == null || ownerSlime == null || IsBot(owner.Id))
            {
                return;
            }
            if(GameSessionHandler.HasGameEnded())
            {
                return;
            }
            // One live bot per owner. A dead bot stays in the table until removal, but it doesn't
            // block a new summon.
            foreach(KeyValuePair<int, BotState> existing in Bots)
            {
                Player bot = PlayerHandler.Get().GetPlayer(existing.Key);
                if(existing.Value.OwnerId == owner.Id && bot != null && bot.IsAlive)
                {
                    return;
                }
            }

            // Only the ability objects and their icons are copied from owner.
            List<NamedSprite> abilities = CopyOwnerAbilities(ownerSlime);
            if(abilities.Count == 0)
            {
                Plugin.Log.LogError("Couldn't find any abilities for the blob");
                return;
            }
            PlayerCollision ownerCollision = ownerSlime.GetPlayerCollision();
            if(ownerCollision == null || ownerCollision.reviveEffectPrefab == null)
            {
                Plugin.Log.LogError("Couldn't find the slime prefab to spawn a blob");
                return;
            }
            // The id is taken only after every check has passed, so a failed summon uses none.
            int id = _nextId++;
            Vec2 spawnPosition = info.position + SpawnOffset;
            // The bot shares its owner's team and colour, and starts out with itself as its only
            // living player or clone.
            Player player = new Player(id, owner.Team)
            {
                Color = owner.Color,
                UsesKeyboardAndMouse = false,
                IsLocalPlayer = false,
                playersAndClonesStillAlive = 1
            };
            foreach(NamedSprite ability in abilities)
            {
                player.Abilities.Add(ability.associatedGameObject);
                player.AbilityIcons.Add(ability.sprite);
            }
            // The bot enters the match's own player list; the player count patch leaves it out of
            // the count.
            PlayerHandler.Get().PlayerList().Add(player);

            // The slime comes from the prefab the game re-creates a slime from, with the copied abilities filling its lists.
            SlimeController slime = FixTransform.InstantiateFixed<SlimeController>(ownerCollision.reviveEffectPrefab.emptyPlayerPrefab, spawnPosition);
            slime.playerNumber = id;
            slime.GetPlayerSprite().sprite = null;
            slime.GetPlayerSprite().material = owner.Color;
            slime.abilities = new List<AbilityMonoBehaviour>();
            List<Sprite> icons = new List<Sprite>();
            foreach(NamedSprite ability in abilities)
            {
                // Abilities holds the prefabs, while CurrentAbilities and the slime hold inactive
                // instances of them.
                GameObject instance = FixTransform.InstantiateFixed(ability.associatedGameObject, Vec2.zero);
                instance.SetActive(false);
                player.CurrentAbilities.Add(instance);
                slime.abilities.Add(instance.GetComponent<AbilityMonoBehaviour>());
                icons.Add(ability.sprite);
            }

            // Indicators for the bot's abilities, in its summoner's team colour.
            slime.AbilityReadyIndicators = MakeIndicators(ownerCollision.reviveEffectPrefab, slime, owner.Team, icons);

            // ReSpawn finishes setting the slime up.
            slime.ReSpawn(spawnPosition);

            BotIds.Add(id);

            // A fresh state that holds off shooting for a moment after spawning.
            Bots[id] = new BotState
            {
                OwnerId = owner.Id,
                Slime = slime,
                Body = slime.GetComponent<PlayerBody>(),
                Physics = slime.GetComponent<PlayerPhysics>(),
                ShotCooldownTicks = 60
            };
            Plugin.Log.LogInfo($"Player {owner.Id} summoned blob {id}");
        }

        public static void RemoveAll()
        {
            // With no bots, nothing is logged and the navigator isn't reset.
            if(Bots.Count == 0)
            {
                return;
            }

            // Destroys each bot's indicators, abilities and slime.
            foreach(KeyValuePair<int, BotState> pair in Bots)
            {
                SlimeController slime = pair.Value.Slime;
                // A slime the game has already destroyed is skipped.
                if(slime == null || slime.IsDestroyed)
                {
                    continue;
                }
                if(slime.AbilityReadyIndicators != null)
                {
                    foreach(AbilityReadyIndicator indicator in slime.AbilityReadyIndicators)
                    {
                        if(indicator != null)
                        {
                            // The indicators were made with plain Instantiate, so plain Destroy
                            // removes them; the fixed-math objects go through DestroyFix.
                            UnityEngine.Object.Destroy(indicator.gameObject);
                        }
                    }
                }
                for(int i = 0; i < slime.abilities.Count; i++)
                {
                    AbilityMonoBehaviour ability = slime.abilities[i];
                    if(ability != null && !ability.IsDestroyed)
                    {
                        Updater.DestroyFix(ability.gameObject);
                    }
                }
                slime.abilities.Clear();
                Updater.DestroyFix(slime.gameObject);
            }

            // The bots joined the match's own player list, so take them back out.
            PlayerHandler.Get().PlayerList()?.RemoveAll(p => IsBot(p.Id));
            // The count is logged before the table is cleared.
            Plugin.Log.LogInfo($"Removed {Bots.Count} blob(s)");
            Bots.Clear();
            BotIds.Clear();
            _nextId = FirstBotId;
            Navigator.Reset();
        }

        // Makes the three ability indicators from the prefab, following the slime and showing the given icons.
        private static AbilityReadyIndicator[] MakeIndicators(ReviveEffect prefab, SlimeController slime, int team, List<Sprite> icons)
        {
            // Always three indicators: any beyond the icon count get no sprite, and icons past the
            // third are ignored.
            AbilityReadyIndicator[] indicators = new AbilityReadyIndicator[3];
            for(int i = 0; i < indicators.Length; i++)
            {
                AbilityReadyIndicator indicator = UnityEngine.Object.Instantiate(prefab.AbilityReadyIndicators[i]).GetComponent<AbilityReadyIndicator>();
                indicator.Init();
                // The team number indexes the prefab's team colours, so it must be within that
                // array.
                indicator.SetColor(prefab.teamColors.teamColors[team].fill);

                // Each indicator follows the slime and starts hidden.
                indicator.GetComponent<FollowTransform>().Leader = slime.transform;
                indicator.gameObject.SetActive(false);
                if(i < icons.Count)
                {
                    indicator.SetSprite(icons[i], true);
                }
                indicators[i] = indicator;
            }
            return indicators;
        }

        // The blob copies every ability the summoner carries, skipping the mod's own. Falls back to the bow if the summoner carries nothing else.
        private static List<NamedSprite> CopyOwnerAbilities(SlimeController ownerSlime)
        {
            List<NamedSprite> result = new List<NamedSprite>();
            NamedSpriteList list = ownerSlime.abilityIconsFull;
            if(ownerSlime.abilities != null)
            {
                foreach(AbilityMonoBehaviour abilityMono in ownerSlime.abilities)
                {
                    if(abilityMono == null || abilityMono.IsDestroyed)
                    {
                        continue;
                    }
                    // Unity appends "(Clone)" to instantiated names; it is stripped, and the name
                    // is matched ignoring case.
                    string name = abilityMono.gameObject.name.Replace("(Clone)", "").Trim();
                    // The bot never carries the summoning ability itself.
                    if(name == AbilityGrid_Awake_Patch.AbilityName)
                    {
                        continue;
                    }
                    if(TryFindAbility(list, name.ToLower(), out NamedSprite copied))
                    {
                        result.Add(copied);
                    }
                }
            }
            // The bow is used only when nothing else matched.
            if(result.Count == 0 && TryFindAbility(list, "bow", out NamedSprite fallback))
            {
                result.Add(fallback);
            }
            return result;
        }

        private static bool TryFindAbility(NamedSpriteList list, string name, out NamedSprite ability)
        {
            ability = default;
            if(list == null || list.sprites == null)
            {
                return false;
            }
            // The first entry whose name matches ignoring case; an entry without a game object
            // counts as missing.
            int index = list.sprites.FindIndex(s => s.name != null && s.name.ToLower() == name);
            if(index < 0 || list.sprites[index].associatedGameObject == null)
            {
                return false;
            }
            ability = list.sprites[index];
            return true;
        }
    }
}
