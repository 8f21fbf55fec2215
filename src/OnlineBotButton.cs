/*
 * Builds a clickable BOTS button under the FIND PLAYERS button each time the online
 * character-select scene loads, and keeps it in step every frame. OnSceneLoaded creates the object
 * with a fill image, a ring child and a label child, and hands them to the component. LateUpdate
 * hides all three outside a valid lobby or while the anchor is inactive. It also clamps the host's
 * bot count to the free slots, advances the hover fade, lays the button out off the anchor's world
 * corners and recolors it. Clicks by the host cycle the count stored in lobby data through
 * OnlineBots.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace BoplBotl
{
    // The online lobby's BOTS toggle, beside FIND PLAYERS: clicking it cycles the team's bot count.
    internal class OnlineBotButton : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        // Rect sized off FIND PLAYERS' rect, mirroring its look: width 0.9 of it, height 0.6 of it,
        // gap 0.12 of its height, corners at half of this button's height, the ring fading between
        // the blue and orange FIND PLAYERS uses.
        private const float HeightOfAnchor = 0.6f;
        private const float WidthOfAnchor = 0.9f;
        private const float GapOfAnchor = 0.12f;
        private const float CornerOfHeight = 0.5f;
        private const float ScreenMargin = 8f; // px, so the button clears the screen's lower edge
        private const float FadeSpeed = 10f;   // toward 1 while hovered, toward 0 on the way back

        /// <summary>
        /// Supplies the lobby palette colors read by Refresh; set only in OnSceneLoaded.
        /// </summary>
        private CharacterSelectHandler_online _handler;
        private RectTransform _anchor; // FIND PLAYERS' rect, the layout reference
        /// <summary>
        /// The button's own rect, resized and repositioned by every Layout.
        /// </summary>
        private RectTransform _rect;
        private Image _fill;
        private Image _border;
        private TextMeshProUGUI _label;
        private bool _hovering;
        /// <summary>
        /// Hover fade in 0..1 that moves the ring from blue to orange; at FadeSpeed 10 a full fade
        /// takes about 0.1 s.
        /// </summary>
        private float _hoverTime;

        /// <summary>
        /// Hooked to SceneManager.sceneLoaded in Plugin.Awake, so it runs on every scene load,
        /// returns unless the scene is ChSelect_online, and makes a fresh button on each such load.
        /// </summary>
        public static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (scene.name != "ChSelect_online") return;
            CharacterSelectHandler_online handler = UnityEngine.Object.FindObjectOfType<CharacterSelectHandler_online>();
            // Without the FIND PLAYERS border there is nothing to size or place against, so no
            // button is made.
            if (handler == null || handler.findPlayersBorder == null)
            {
                Plugin.Log.LogWarning("Couldn't find the online FIND PLAYERS button, no BOTS button");
                return;
            }
            RectTransform anchor = handler.findPlayersBorder.rectTransform;

            // The Image added here is the fill and also the only raycast target that receives
            // pointer events, since the border and label turn raycasts off.
            var buttonObject = new GameObject("BoplBotl Online Bots Button",
                typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(OnlineBotButton));
            // Parented beside the anchor, so Layout can convert world sizes through this shared
            // parent's lossy scale.
            buttonObject.transform.SetParent(anchor.parent, false);
            // As the last sibling it draws above the anchor's siblings.
            buttonObject.transform.SetAsLastSibling();

            var button = buttonObject.GetComponent<OnlineBotButton>();
            button._handler = handler;
            button._anchor = anchor;
            button._rect = buttonObject.GetComponent<RectTransform>();
            button._fill = buttonObject.GetComponent<Image>();
            button._fill.sprite = RoundedSprites.Fill;
            // Sliced keeps the Radius-pixel corners unstretched while the center stretches.
            button._fill.type = Image.Type.Sliced;
            button._border = MakeChild<Image>(buttonObject.transform, "Border");
            button._border.sprite = RoundedSprites.Ring;
            button._border.type = Image.Type.Sliced;
            button._border.raycastTarget = false;
            button._label = MakeChild<TextMeshProUGUI>(buttonObject.transform, "Label");
            // Borrows FIND PLAYERS' font and material when its text exists, so both labels match.
            if (handler.findPlayersText != null)
            {
                button._label.font = handler.findPlayersText.font;
                button._label.fontSharedMaterial = handler.findPlayersText.fontSharedMaterial;
            }
            button._label.alignment = TextAlignmentOptions.Center;
            button._label.fontStyle = FontStyles.Bold;
            // Auto-sizing between 8 and 200 points fits the text to whatever height Layout gives,
            // inside the margins below.
            button._label.enableAutoSizing = true;
            button._label.fontSizeMin = 8f;
            button._label.fontSizeMax = 200f;
            // Left, top, right and bottom padding, keeping the text off the rounded ends.
            button._label.margin = new Vector4(12f, 4f, 12f, 4f);
            button._label.raycastTarget = false;
        }

        /// <summary>
        /// Makes a child stretched over its parent by full anchors and zero offsets, so it follows
        /// the button's size with no layout of its own.
        /// </summary>
        private static T MakeChild<T>(Transform parent, string name) where T : Component
        {
            var childObject = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(T));
            childObject.transform.SetParent(parent, false);
            var childRect = childObject.GetComponent<RectTransform>();
            childRect.anchorMin = Vector2.zero;
            childRect.anchorMax = Vector2.one;
            childRect.offsetMin = Vector2.zero;
            childRect.offsetMax = Vector2.zero;
            return childObject.GetComponent<T>();
        }

        private static bool IsHost
        {
            get { return SteamManager.LocalPlayerIsLobbyOwner; }
        }

        // The largest count that still leaves the round at four players: 3 in a lobby counting the
        // host only, fewer as the lobby fills, 0 once it's full.
        private static int MaxBotsNow()
        {
            // The local player plus every connected player; for example two connected players give
            // 3 humans and a maximum of 1 bot.
            int humans = SteamManager.instance != null ? SteamManager.instance.connectedPlayers.Count + 1 : 1;
            // Clamped so a lobby of four or more yields 0 rather than a negative count.
            return Mathf.Clamp(4 - humans, 0, OnlineBots.MaxBots);
        }

        /// <summary>
        /// Toggles the components instead of deactivating the object, so this method keeps running
        /// and the button can reappear.
        /// </summary>
        private void LateUpdate()
        {
            bool shown = _anchor != null
                && _anchor.gameObject.activeInHierarchy
                && SteamManager.instance != null
                && SteamManager.instance.currentLobby.Id.IsValid;
            _fill.enabled = shown;
            _border.enabled = shown;
            _label.enabled = shown;
            // A hidden button skips layout and coloring, and its disabled fill also makes
            // OnPointerClick ignore clicks.
            if (!shown) return;

            // Only the host writes the count; for example a count of 3 with one guest drops to 2.
            if (IsHost && OnlineBots.Count > MaxBotsNow()) // more humans joined after you set it
                OnlineBots.SetCount(MaxBotsNow());

            // The fade rises only while the host hovers and falls otherwise, clamped to 0..1.
            _hoverTime = Mathf.Clamp01(_hoverTime + (_hovering && IsHost ? Time.deltaTime : -Time.deltaTime) * FadeSpeed);

            Layout();
            Refresh();
        }

        /// <summary>
        /// A nonzero count fills orange with a white ring, zero fills dark blue with the
        /// hover-faded ring, and clients get the disabled shades.
        /// </summary>
        private void Refresh()
        {
            int count = OnlineBots.Count;
            Color fill = count > 0 ? _handler.orange : _handler.darkBlue;
            Color border = Color.Lerp(_handler.blue, _handler.orange, _hoverTime);
            if (!IsHost) // clients see, but can't use, it
            {
                fill = count > 0 ? _handler.disabledOrange : _handler.disabledDarkBlue;
                border = _handler.disabledBlue;
            }
            _fill.color = fill;
            // A white ring marks bots as on, overriding both the hover fade and the client's
            // disabled ring.
            _border.color = count > 0 ? Color.white : border;
            _label.color = IsHost ? Color.white : _handler.disabledWhite;
            _label.text = IsHost ? "BOTS: " + count : "BOTS: " + count + " (HOST PICKS)";
        }

        // Geometry off FIND PLAYERS' rect: just under it, centered on it.
        private void Layout()
        {
            var corners = new Vector3[4];
            _anchor.GetWorldCorners(corners); // bottom-left, top-left, top-right, bottom-right
            // Width runs from bottom-left to bottom-right and height from bottom-left to top-left,
            // both in world units.
            float anchorWidth = corners[3].x - corners[0].x;
            float anchorHeight = corners[1].y - corners[0].y;
            // A collapsed or flipped anchor leaves the previous layout in place.
            if (anchorWidth <= 0f || anchorHeight <= 0f) return;

            float width = anchorWidth * WidthOfAnchor;
            float height = anchorHeight * HeightOfAnchor;
            Vector3 lossyScale = transform.parent.lossyScale;
            _rect.localScale = Vector3.one; // equal corner radius all around
            // Sizes are world units, so dividing by the parent's lossy scale gives the local
            // sizeDelta.
            _rect.sizeDelta = new Vector2(width / lossyScale.x, height / lossyScale.y);
            // Centered under the anchor's bottom edge; with an anchor height of 100 and a button
            // height of 60, the center sits 12 + 30 = 42 below.
            _rect.position = (corners[0] + corners[3]) * 0.5f + Vector3.down * (anchorHeight * GapOfAnchor + height * 0.5f);

            Canvas canvas = GetComponentInParent<Canvas>();
            // Falls back to 100 reference pixels per unit when no canvas is found.
            float referencePixelsPerUnit = canvas != null ? canvas.referencePixelsPerUnit : 100f;
            float halfSize = _rect.sizeDelta.y * 0.5f; // layout height, used for the corner fraction
            if (halfSize > 0f)
            {
                // Scales the sprite's Radius border so each corner spans half the button's height,
                // making the ends fully round; at 100 reference pixels per unit and halfSize 24
                // the multiplier is 24/24 = 1.
                float multiplier = RoundedSprites.Radius * (referencePixelsPerUnit / 100f) / halfSize;
                _fill.pixelsPerUnitMultiplier = multiplier;
                _border.pixelsPerUnitMultiplier = multiplier;
            }
            // Runs last because it reads the position just set.
            KeepOnScreen(canvas, height);
        }

        /// <summary>
        /// Moves the button up just enough that its lower edge sits ScreenMargin pixels above the
        /// bottom of the screen.
        /// </summary>
        private void KeepOnScreen(Canvas canvas, float worldHeight)
        {
            if (canvas == null) return;
            // Overlay canvases map world to screen with no camera, which WorldToScreenPoint takes
            // as null.
            Camera camera = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
            Vector3 position = _rect.position;
            float bottom = RectTransformUtility.WorldToScreenPoint(camera, position + Vector3.down * (worldHeight * 0.5f)).y;
            float top = RectTransformUtility.WorldToScreenPoint(camera, position + Vector3.up * (worldHeight * 0.5f)).y;
            // Nothing moves when the edge is already clear, or when the screen height is zero or
            // inverted, which would break the ratio below.
            if (bottom >= ScreenMargin || top <= bottom) return;
            // Converts the pixel shortfall into world units; a bottom at -10 px with 60 world
            // units spanning 120 px moves it up 18 * 0.5 = 9.
            _rect.position = position + Vector3.up * ((ScreenMargin - bottom) * (worldHeight / (top - bottom)));
        }

        /// <summary>
        /// With a maximum of 2, clicks go 0, 1, 2, 0; when the maximum is 0, every click sets 0.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (!_fill.enabled || !IsHost) return; // clients can't change it
            int max = MaxBotsNow();
            int next = OnlineBots.Count + 1;
            if (next > max) next = 0;
            OnlineBots.SetCount(next);
            // Skipped when no AudioManager exists; any nonzero count plays accept.
            AudioManager.Get()?.Play(next > 0 ? "accept" : "decline");
        }

        /// <summary>
        /// The hover flag feeds the fade in LateUpdate.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData) { _hovering = true; }

        public void OnPointerExit(PointerEventData eventData) { _hovering = false; }
    }
}
