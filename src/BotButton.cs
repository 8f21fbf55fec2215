using BoplFixedMath;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace BoplBotl
{
    // A button for adding bots, placed under the JOIN button of each character select box. A click toggles a bot for that box and plays a sound.
    internal class BotButton : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        // The button's size and its gap below the JOIN button, as fractions of the JOIN button's size.
        private const float HeightOfJoin = 0.4f;
        /// <summary>
        /// With a JOIN button 200 wide and 100 high, the button is 160 by 40, and its top edge sits
        /// 4 below the JOIN button's bottom edge.
        /// </summary>
        private const float WidthOfJoin = 0.8f;
        private const float GapOfJoin = 0.04f;

        // Screen pixels kept between the button and the bottom of the screen.
        private const float ScreenMargin = 8f;

        // The rounded corners' size as a fraction of the button's height.
        private const float CornerOfHeight = 0.5f;

        // How fast the hover fade runs, in full fades per second.
        private const float FadeSpeed = 10f;

        // The character select box and JOIN button this button belongs to.
        private CharacterSelectBox _box;
        private CharSelectClickToJoin _join;
        private Color _onColor;
        private int _slot;

        // The button's fill and its outline.
        private Image _fill;
        private Image _border;

        // The button's text.
        private TextMeshProUGUI _label;
        private RectTransform _rect;

        // Whether the pointer is over the button.
        private bool _hovering;

        // 0 for the JOIN button's base colours, 1 for its hover colours.
        private float _hoverTime;

        // Adds a bot button to every character select box when the character select scene loads.
        public static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Only the character select scene gets buttons; every other scene load is ignored.
            if(scene.name != "CharacterSelect")
            {
                return;
            }
            CharacterSelectHandler handler = FindObjectOfType<CharacterSelectHandler>();
            if(handler == null)
            {
                return;
            }

            // The character select scene can be reloaded at any time, so always make a new button per box.
            for(int i = 0; i < handler.characterSelectBoxes.Length && i < LobbyBots.Slots.Length; i++)
            {
                CharacterSelectBox box = handler.characterSelectBoxes[i];
                // A box without a join colour object has no JOIN button to copy, so it gets no bot
                // button.
                CharSelectClickToJoin join = box.joinColor != null ? box.joinColor.GetComponent<CharSelectClickToJoin>() : null;
                if(join == null || join.fillImage == null || join.borderImage == null || join.textComponent == null)
                {
                    Plugin.Log.LogWarning("Couldn't find box " + i + "'s JOIN button, no bot button for it");
                    continue;
                }
                Create(box, join, handler.orange, i);
            }
        }

        // Makes a box's button and places it under its JOIN button.
        private static void Create(CharacterSelectBox box, CharSelectClickToJoin join, Color onColor, int slot)
        {
            // The root's Image is the fill and the only pointer target, so clicks and hovers reach
            // this component.
            GameObject go = new GameObject("BoplBotl Bot Button", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(BotButton));
            // The button is a sibling of the box rather than its child, and is last so it draws
            // over the other siblings.
            go.transform.SetParent(box.transform.parent, false);
            go.transform.SetAsLastSibling();

            BotButton element = go.GetComponent<BotButton>();
            element._box = box;
            element._join = join;
            element._onColor = onColor;
            element._slot = slot;
            element._rect = go.GetComponent<RectTransform>();

            element._fill = go.GetComponent<Image>();
            UseRounded(element._fill, RoundedSprites.Fill);
            element._border = MakeChild<Image>(go.transform, "Border");
            UseRounded(element._border, RoundedSprites.Ring);
            // The border and label sit over the fill but take no pointer hits.
            element._border.raycastTarget = false;

            element._label = MakeChild<TextMeshProUGUI>(go.transform, "Label");
            // The same font and material as the JOIN label, so both texts match.
            element._label.font = join.textComponent.font;
            element._label.fontSharedMaterial = join.textComponent.fontSharedMaterial;
            element._label.alignment = TextAlignmentOptions.Center;
            element._label.fontStyle = FontStyles.Bold;
            // The text shrinks or grows between 8 and 200 to fit whatever height the layout gives.
            element._label.enableAutoSizing = true;
            element._label.fontSizeMin = 8f;
            element._label.fontSizeMax = 200f;
            element._label.margin = new Vector4(12f, 4f, 12f, 4f);
            element._label.raycastTarget = false;

            element.Layout();
            element.Refresh();
        }

        // Makes a child that fills its parent.
        private static T MakeChild<T>(Transform parent, string name) where T : Component
        {
            GameObject go = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(T));
            go.transform.SetParent(parent, false);
            RectTransform rt = go.GetComponent<RectTransform>();
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            return go.GetComponent<T>();
        }

        // Gives an image a rounded sprite, sliced so its corners keep their shape.
        private static void UseRounded(Image image, Sprite sprite)
        {
            image.sprite = sprite;
            image.type = Image.Type.Sliced;
            image.fillCenter = true;
        }

        // Scales the sprites' pixels per unit so the rounded corners stay in proportion to the button's height.
        private void SetCornerRadius(float localHeight)
        {
            Canvas canvas = GetComponentInParent<Canvas>();
            // The 100 is used only when no canvas is found.
            float referencePixelsPerUnit = canvas != null ? canvas.referencePixelsPerUnit : 100f;
            float cornerHeight = localHeight * CornerOfHeight;
            // A zero height would divide by zero in the ratio below.
            if(cornerHeight <= 0f)
            {
                return;
            }
            // With 100 reference pixels per unit and a 40-unit-high button, the multiplier is 24 /
            // 20 = 1.2; halving the height doubles it.
            float ratio = RoundedSprites.Radius * (referencePixelsPerUnit / 100f) / cornerHeight;
            _fill.pixelsPerUnitMultiplier = ratio;
            _border.pixelsPerUnitMultiplier = ratio;
        }

        // Sizes the button from the JOIN button's world corners and places it just below it.
        private void Layout()
        {
            // Unity fills the corners as bottom-left, top-left, top-right, bottom-right, so 0 to 3
            // spans the width and 0 to 1 the height.
            Vector3[] c = new Vector3[4];
            _join.fillImage.rectTransform.GetWorldCorners(c);
            float width = c[3].x - c[0].x;

            // A hidden or collapsed JOIN button has no usable size.
            float height = c[1].y - c[0].y;
            if(width <= 0f || height <= 0f)
            {
                return;
            }

            float buttonWidth = width * WidthOfJoin;
            float buttonHeight = height * HeightOfJoin;
            Vector3 center = (c[0] + c[3]) * 0.5f;

            // The size is in the parent's units, so the world size is divided by the parent's scale.
            Vector3 scale = transform.parent.lossyScale;
            // With the local scale at one, the size set below maps straight onto the parent's
            // units.
            _rect.localScale = Vector3.one;
            _rect.sizeDelta = new Vector2(buttonWidth / scale.x, buttonHeight / scale.y);
            SetCornerRadius(_rect.sizeDelta.y);
            // The centre drops by the gap plus half the button's height, so the top edge lands
            // exactly one gap below the JOIN button.
            _rect.position = center + Vector3.down * (height * GapOfJoin + buttonHeight * 0.5f);
            KeepOnScreen(buttonHeight);
        }

        // Moves the button back up when its bottom edge falls below the screen margin.
        private void KeepOnScreen(float worldHeight)
        {
            Canvas canvas = GetComponentInParent<Canvas>();
            if(canvas == null)
            {
                return;
            }
            // A screen space overlay canvas converts world to screen points without a camera.
            Camera camera = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
            float bottom = RectTransformUtility.WorldToScreenPoint(camera, _rect.position + Vector3.down * (worldHeight * 0.5f)).y;
            float top = RectTransformUtility.WorldToScreenPoint(camera, _rect.position + Vector3.up * (worldHeight * 0.5f)).y;

            // A degenerate transform (a zero scale causes this) isn't safe to divide by below.
            if(bottom >= ScreenMargin || top <= bottom)
            {
                return;
            }

            // World units per screen pixel.
            float pixelsPerUnit = worldHeight / (top - bottom);

            // Moves up by the missing pixels, in world units.
            _rect.position += Vector3.up * ((ScreenMargin - bottom) * pixelsPerUnit);
        }

        /// <summary>
        /// Runs after the frame's Updates, so the layout follows wherever the JOIN button ended up
        /// this frame.
        /// </summary>
        private void LateUpdate()
        {
            bool shown = _box != null && _box.menuState == CharSelectMenu.IN_SLOT && _join.gameObject.activeInHierarchy;

            // A hidden button clears its slot's toggle, so a bot only stays on while the box shows the button.
            if(!shown)
            {
                LobbyBots.Slots[_slot] = false;
            }
            _fill.enabled = shown;
            _border.enabled = shown;
            _label.enabled = shown;
            if(!shown)
            {
                return;
            }
            // At 10 fades per second a full fade takes 0.1 s; the clamp keeps the value between 0
            // and 1.
            _hoverTime = Mathf.Clamp01(_hoverTime + (_hovering ? Time.deltaTime : -Time.deltaTime) * FadeSpeed);
            // Layout runs every frame because the JOIN button can move or resize at any time.
            Layout();
            Refresh();
        }

        // A toggled-on bot shows the on colour, otherwise the JOIN button's colours eased by the hover.
        private void Refresh()
        {
            if(LobbyBots.Slots[_slot])
            {
                // At full hover the on colour is a quarter of the way towards white.
                _fill.color = Color.Lerp(_onColor, Color.white, _hoverTime * 0.25f);
                _border.color = Color.white;
                _label.color = Color.white;
                _label.text = "BOT: ON";
                return;
            }
            _fill.color = Color.Lerp(_join.baseColor, _join.hoverColor, _hoverTime);
            _border.color = Color.Lerp(_join.borderBaseColor, _join.borderHoverColor, _hoverTime);
            _label.color = Color.Lerp(_join.textBaseColor, _join.textHoverColor, _hoverTime);
            _label.text = "+ ADD BOT";
        }

        // Toggles the slot's bot while the button is shown.
        public void OnPointerClick(PointerEventData eventData)
        {
            // The fill is enabled only while the button is shown, so clicks on a hidden button do
            // nothing.
            if(!_fill.enabled)
            {
                return;
            }
            LobbyBots.Slots[_slot] = !LobbyBots.Slots[_slot];
            // When there is no audio manager the toggle still happens, just without a sound.
            AudioManager.Get()?.Play(LobbyBots.Slots[_slot] ? "accept" : "decline");
            Refresh();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _hovering = true;
        }
        public void OnPointerExit(PointerEventData eventData)
        {
            _hovering = false;
        }
    }
}
