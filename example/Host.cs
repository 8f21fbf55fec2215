// The host's part, as the loader and the game play it: loading the plug-in onto a game object, the
// game's managers, ability list and prefabs, and the scenes it lays out (the scene files' part).
using System.Linq;
using BoplFixedMath;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace BoplBotl.Example
{
    /// <summary>
    /// Builds the game's start-up state and the test scenes by hand. StartGame fills Abilities,
    /// Colors and PlayerPrefab, which AddHuman, Ability, AbilityPicker, the scene builders and
    /// MakePlayerPrefab read, so it has to run first; until then they are null.
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// Filled in the order Bow, Dash, Teleport, Random. The same list object goes to
        /// SteamManager, to the player prefab's SlimeController and to AbilityPicker when no list
        /// is given, so a change to it is seen by all of them.
        /// </summary>
        public static NamedSpriteList Abilities;
        /// <summary>
        /// Four colours indexed by team: 0 Yellow, 1 Red, 2 Blue, 3 Green.
        /// </summary>
        public static PlayerColors Colors;
        public static GameObject PlayerPrefab;
        /// <summary>
        /// Inactive holder kept over scene loads. The ability, player, revive effect and indicator
        /// templates are parented to it, so none of them is active in the hierarchy and
        /// FindObjectsOfType skips them.
        /// </summary>
        private static GameObject _prefabs;

        // The loader puts the plug-in on a game object kept over scene loads, so the engine wakes it.
        public static void LoadPlugin()
        {
            var manager = new GameObject("BepInEx_Manager");
            Object.DontDestroyOnLoad(manager);
            manager.AddComponent<Plugin>();
        }

        // The game's own start: fixed settings, managers kept over loads, the ability list and prefabs.
        public static void StartGame()
        {
            GameTime.FixedTimeStep = (Fix)(1d / 60);
            SceneBounds.WaterHeight = (Fix)(-12L);
            Settings.Current = new Settings { NumberOfAbilities = 2 };
            // Must exist before AddAbility and MakePlayerPrefab, which parent their templates to
            // it. It is made inactive here, so each template goes inactive as soon as it is
            // parented.
            _prefabs = new GameObject("Prefabs");
            _prefabs.SetActive(false);
            Object.DontDestroyOnLoad(_prefabs);

            // Registration order is list order, so Bow is index 0 and Random is index 3. Ability
            // looks them up by name instead.
            Abilities = new NamedSpriteList();
            AddAbility("Bow", typeof(AbilityMonoBehaviour));
            AddAbility("Dash", typeof(AbilityMonoBehaviour));
            AddAbility("Teleport", typeof(InstantAbility));
            AddAbility("Random", typeof(AbilityMonoBehaviour));
            // Team i gets colorNames[i]. The array has exactly four slots, so AddHuman needs a
            // team from 0 to 3.
            Colors = new PlayerColors { playerColors = new PlayerColor[4] };
            string[] colorNames = { "Yellow", "Red", "Blue", "Green" };
            for(int i = 0; i < colorNames.Length; i++) Colors.playerColors[i] = new PlayerColor { playerMaterial = new Material(colorNames[i]) };
            // Comes after the abilities, because MakePlayerPrefab hands the filled Abilities list
            // to SlimeController.
            PlayerPrefab = MakePlayerPrefab();

            // Built inactive so that abilityIcons is set before SteamManager and AudioManager wake
            // on SetActive(true).
            GameObject managers = Inactive("Managers", typeof(AudioManager), typeof(SteamManager));
            managers.GetComponent<SteamManager>().abilityIcons = Abilities;
            managers.SetActive(true);
            Object.DontDestroyOnLoad(managers);
        }

        public static Player AddHuman(int id, int team)
        {
            // The colour follows the team, not the id, so two players on team 1 both get Red. A
            // team outside 0 to 3 throws IndexOutOfRangeException.
            var human = new Player(id, team) { Color = Colors.playerColors[team].playerMaterial, IsLocalPlayer = true, CanUseAbilities = true };
            // Nothing here checks for an existing player with the same id.
            PlayerHandler.Get().PlayerList().Add(human);
            return human;
        }

        /// <summary>
        /// Names are compared exactly, case included, so only the four names StartGame registers
        /// can match.
        /// </summary>
        public static GameObject Ability(string name) => Abilities.sprites.Find(s => s.name == name).associatedGameObject;

        // Four boxes, each with a JOIN button; a joined box's JOIN button is hidden.
        public static CharacterSelectHandler CharacterSelect(params int[] joined)
        {
            // Set only inside the scene callback, so the returned handler is null unless LoadScene
            // runs that callback before it returns.
            CharacterSelectHandler handler = null;
            SceneManager.LoadScene("CharacterSelect", () =>
            {
                RectTransform canvas = MakeCanvas();
                // Unlike the online handler, this one is created active, so anything it does on
                // waking runs before orange, playerColors and the boxes are set.
                handler = new GameObject("CharacterSelectHandler", typeof(CharacterSelectHandler)).GetComponent<CharacterSelectHandler>();
                handler.orange = new Color(1f, 0.5f, 0f);
                handler.playerColors = Colors;
                handler.characterSelectBoxes = new CharacterSelectBox[4];
                for(int i = 0; i < 4; i++)
                {
                    // Boxes are 400 wide with centres 480 apart: x = -720, -240, 240 and 720 for i
                    // = 0 to 3, which leaves an 80-unit gap between neighbours.
                    RectTransform box = UiRect("Box " + i, canvas, new Vector2(-720f + 480f * i, 0f), new Vector2(400f, 600f), typeof(CharacterSelectBox));
                    // The JOIN button sits 200 below its box's centre. Its own Image is the fill,
                    // and Border and Text are 200 by 100 children laid over it.
                    RectTransform join = UiRect("JOIN", box, new Vector2(0f, -200f), new Vector2(200f, 100f), typeof(Image), typeof(CharSelectClickToJoin));
                    var click = join.GetComponent<CharSelectClickToJoin>();
                    click.fillImage = join.GetComponent<Image>();
                    click.borderImage = UiRect("Border", join, Vector2.zero, new Vector2(200f, 100f), typeof(Image)).GetComponent<Image>();
                    click.textComponent = UiRect("Text", join, Vector2.zero, new Vector2(200f, 100f), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
                    click.baseColor = new Color(0.1f, 0.2f, 0.5f);
                    click.hoverColor = new Color(0.2f, 0.4f, 1f);
                    click.borderBaseColor = new Color(0.3f, 0.5f, 1f);
                    click.borderHoverColor = Color.white;
                    click.textBaseColor = new Color(0.8f, 0.8f, 0.8f);
                    click.textHoverColor = Color.white;
                    var boxComponent = box.GetComponent<CharacterSelectBox>();
                    // joinColor is the JOIN object itself, the same object that is hidden below
                    // for a joined box.
                    boxComponent.joinColor = join.gameObject;
                    handler.characterSelectBoxes[i] = boxComponent;
                    // joined holds box indexes; values outside 0 to 3 match nothing, and an empty
                    // call hides no button. Hiding JOIN also hides its Border and Text children.
                    if(System.Array.IndexOf(joined, i) >= 0) join.gameObject.SetActive(false);
                }
            });
            return handler;
        }

        // The online character select, in a lobby owned by the given user.
        public static CharacterSelectHandler_online OnlineCharacterSelect(ulong lobbyId, ulong owner)
        {
            // Set before the scene loads, so the lobby and its owner are already in place when the
            // handler wakes.
            SteamManager.instance.currentLobby = new Lobby(lobbyId, owner);
            CharacterSelectHandler_online handler = null;
            // As in CharacterSelect, the handler returned is null unless LoadScene runs this
            // callback before returning.
            SceneManager.LoadScene("ChSelect_online", () =>
            {
                RectTransform canvas = MakeCanvas();
                // The FIND PLAYERS rectangle's Image serves as the handler's border, and its Text
                // child serves as the label.
                RectTransform findPlayers = UiRect("FIND PLAYERS", canvas, new Vector2(0f, -300f), new Vector2(300f, 80f), typeof(Image));
                // Kept inactive until go.SetActive(true) at the end, so the border, the text and
                // all seven colours are set before it wakes.
                GameObject go = Inactive("CharacterSelectHandler_online", typeof(CharacterSelectHandler_online));
                handler = go.GetComponent<CharacterSelectHandler_online>();
                handler.findPlayersBorder = findPlayers.GetComponent<Image>();
                handler.findPlayersText = UiRect("Text", findPlayers, Vector2.zero, new Vector2(300f, 80f), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
                handler.orange = new Color(1f, 0.5f, 0f);
                handler.darkBlue = new Color(0f, 0.1f, 0.4f);
                handler.blue = new Color(0.2f, 0.4f, 1f);
                handler.disabledOrange = new Color(0.5f, 0.3f, 0.1f);
                handler.disabledDarkBlue = new Color(0.1f, 0.1f, 0.2f);
                handler.disabledBlue = new Color(0.2f, 0.3f, 0.5f);
                handler.disabledWhite = new Color(0.6f, 0.6f, 0.6f);
                handler.playerColors = Colors;
                go.SetActive(true);
            });
            return handler;
        }

        // The ability picker wakes with the given ability list, or else the game's own.
        public static AbilityGrid AbilityPicker(NamedSpriteList list = null)
        {
            // Built inactive so that abilityIcons is set before the grid wakes. No scene is loaded
            // here, so it goes into whatever scene is current.
            GameObject go = Inactive("AbilityGrid", typeof(AbilityGrid));
            // A null list falls back to the game's own Abilities.
            go.GetComponent<AbilityGrid>().abilityIcons = list ?? Abilities;
            go.SetActive(true);
            return go.GetComponent<AbilityGrid>();
        }

        // A level of three platforms: a wide one in the middle and one higher up on each side.
        public static GameSessionHandler Level()
        {
            GameSessionHandler handler = null;
            SceneManager.LoadScene("Level", () =>
            {
                // DetPhysics has to exist before the platforms, because Platform registers each
                // shape through DetPhysics.Get().
                new GameObject("DetPhysics", typeof(DetPhysics));
                // With the half widths given, the middle box spans x -10 to 10 about y 0, and each
                // side box spans 5 either side of x ±24 at y 6.
                Platform("Middle", 0, 0, 10, 1);
                Platform("Left", -24, 6, 5, 1);
                Platform("Right", 24, 6, 5, 1);
                // Built inactive so that playerPrefab and spawnPoints are set before the session
                // handler wakes.
                GameObject go = Inactive("GameSessionHandler", typeof(GameSessionHandler));
                handler = go.GetComponent<GameSessionHandler>();
                handler.playerPrefab = PlayerPrefab;
                // Indexes 0 and 2 stand over the middle platform at x -6 and 6, index 1 over the
                // right platform and index 3 over the left. Each is 3 above its platform's centre.
                handler.spawnPoints = new[] { V(-6, 3), V(24, 9), V(6, 3), V(-24, 9) };
                go.SetActive(true);
            });
            return handler;
        }

        public static StickyRoundedRectangle Platform(string name, long x, long y, long halfWidth, long halfHeight)
        {
            // Created active, so FixTransform and StickyRoundedRectangle wake before the position
            // is set and the shape is registered.
            var go = new GameObject(name, typeof(FixTransform), typeof(StickyRoundedRectangle));
            // right and up carry the half extents, so Platform("Left", -24, 6, 5, 1) gives centre
            // (-24, 6), right (5, 0) and up (0, 1).
            var shape = new RoundedRect
            {
                box = new OrientedBox { center = V(x, y), right = V(halfWidth, 0), up = V(0, halfHeight) },
                radius = (Fix)0.5f,
            };
            go.GetComponent<FixTransform>().position = shape.Pos();
            // Needs a DetPhysics object in the scene already; Level creates one before its
            // platforms.
            DetPhysics.Get().AddRoundedRect(go.GetComponent<FixTransform>(), shape);
            return go.GetComponent<StickyRoundedRectangle>();
        }

        /// <summary>
        /// Whole numbers pass in as longs and widen to double, so V(-24, 9) is exactly (-24, 9).
        /// </summary>
        public static Vec2 V(double x, double y) => new Vec2((Fix)x, (Fix)y);

        private static void AddAbility(string name, System.Type type)
        {
            // Created active at the root, then moved under the inactive holder, where it waits as
            // a template.
            GameObject prefab = new GameObject(name, typeof(FixTransform), type);
            prefab.transform.SetParent(_prefabs.transform);
            // Every ability gets the same kind of blank icon, so only the name and the prefab tell
            // them apart.
            Abilities.sprites.Add(new NamedSprite(name, Sprite.Create(new Texture2D(2, 2), new Rect(0f, 0f, 128f, 128f), new Vector2(0.5f, 0.5f), 100f), prefab, true));
        }

        private static GameObject MakePlayerPrefab()
        {
            GameObject player = new GameObject("Player", typeof(FixTransform), typeof(SlimeController), typeof(PlayerBody),
                typeof(PlayerPhysics), typeof(PlayerCollision), typeof(SpriteRenderer));
            player.transform.SetParent(_prefabs.transform);
            // The player keeps the shared ability list, the same one SteamManager gets.
            player.GetComponent<SlimeController>().abilityIconsFull = Abilities;
            PlayerPhysics physics = player.GetComponent<PlayerPhysics>();
            physics.radius = (Fix)0.5f;
            physics.Speed = (Fix)15L;
            physics.airAccel = (Fix)1.5f;
            physics.gravity_accel = (Fix)1.2f;
            physics.gravity_maxFallSpeed = (Fix)60L;
            physics.jumpStrength = (Fix)40L;
            physics.jumpNormalScaleFactor = Fix.One;
            physics.jumpExtraXStrength = (Fix)0.5f;
            physics.extraJumpTeleportMultiplier = (Fix)0.01f;

            GameObject revive = new GameObject("ReviveEffect", typeof(ReviveEffect));
            revive.transform.SetParent(_prefabs.transform);
            ReviveEffect effect = revive.GetComponent<ReviveEffect>();
            // The revive effect and the player refer to each other. The effect is not a child of
            // the player, though, so a cloned player still points at this one template effect.
            effect.emptyPlayerPrefab = player;
            effect.AbilityReadyIndicators = new GameObject[3];
            // Three indicators, each built with a FollowTransform and parked under the template
            // holder.
            for(int i = 0; i < 3; i++)
            {
                effect.AbilityReadyIndicators[i] = new GameObject("AbilityReadyIndicator", typeof(AbilityReadyIndicator), typeof(FollowTransform));
                effect.AbilityReadyIndicators[i].transform.SetParent(_prefabs.transform);
            }
            effect.teamColors = new TeamColors { teamColors = new TeamColor[4] };
            // Red rises and blue falls with the team: team 0 gets (0, 0.5, 1), team 1 about (0.33,
            // 0.5, 0.67), team 2 about (0.67, 0.5, 0.33) and team 3 (1, 0.5, 0).
            for(int i = 0; i < 4; i++) effect.teamColors.teamColors[i] = new TeamColor { fill = new Color(i / 3f, 0.5f, 1f - i / 3f) };
            player.GetComponent<PlayerCollision>().reviveEffectPrefab = effect;
            return player;
        }

        private static GameObject Inactive(string name, params System.Type[] components)
        {
            var go = new GameObject(name);
            // Deactivated before any component is added, so none wakes until the caller has set
            // its fields and calls SetActive(true).
            go.SetActive(false);
            foreach(System.Type type in components) go.AddComponent(type);
            return go;
        }

        // A screen space overlay canvas over a 1920 by 1080 screen.
        private static RectTransform MakeCanvas()
        {
            // RectTransform comes first so that the object's transform is a RectTransform and the
            // cast below holds.
            var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
            var rect = (RectTransform)canvas.transform;
            rect.sizeDelta = new Vector2(1920f, 1080f);
            // Placed at half its size, so with a centred pivot its corners fall at (0, 0) and
            // (1920, 1080), matching screen pixels.
            rect.position = new Vector3(960f, 540f, 0f);
            return rect;
        }

        private static RectTransform UiRect(string name, RectTransform parent, Vector2 localPosition, Vector2 size, params System.Type[] components)
        {
            // RectTransform is put first, so UiRect("JOIN", box, ..., typeof(Image),
            // typeof(CharSelectClickToJoin)) creates RectTransform, Image and
            // CharSelectClickToJoin, and the cast below holds.
            var types = new System.Type[components.Length + 1];
            types[0] = typeof(RectTransform);
            components.CopyTo(types, 1);
            // The components are added while the object is still an active root, so they wake
            // before the caller sets their fields.
            var rect = (RectTransform)new GameObject(name, types).transform;
            // Parented without keeping world position; localPosition then becomes an offset from
            // the parent's centre.
            rect.SetParent(parent, false);
            rect.localPosition = localPosition;
            rect.sizeDelta = size;
            return rect;
        }

        // A UI object's world corners: bottom-left, top-left, top-right, bottom-right.
        public static Vector3[] Corners(Component ui)
        {
            // The cast throws InvalidCastException if the object's transform is not a
            // RectTransform.
            var corners = new Vector3[4];
            ((RectTransform)ui.transform).GetWorldCorners(corners);
            return corners;
        }

        // The centre of a UI object on the screen, where a click lands on it.
        public static Vector2 ScreenCentre(Component ui)
        {
            Vector3[] corners = Corners(ui);
            // This is the midpoint of bottom-left and top-right. With the canvas at (960, 540) and
            // no scaling, box i's JOIN button centres at (240 + 480i, 340): for box 0, x = 960 -
            // 720 and y = 540 - 200.
            return (corners[0] + corners[2]) * 0.5f;
        }

        // The text of the label a button holds.
        public static string Label(Component button) =>
            Object.FindObjectsOfType<TextMeshProUGUI>().First(t => t.transform.parent == button.transform).text;
    }
}
