// Stand-in for Unity's UI graphics: a graphic with a colour that can take pointer raycasts, and an
// image with a sprite. Nothing is drawn.
namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced }

        public Sprite sprite;
        public Type type;
        public bool fillCenter = true;
        public float pixelsPerUnitMultiplier = 1f;
    }
}
