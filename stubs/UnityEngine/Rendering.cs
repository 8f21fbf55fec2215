// Stand-in for the parts of Unity's renderer that the plug-in touches: textures (PNG decoding
// hands on to StbImageSharp), sprites, materials, sprite renderers, canvases and cameras. Nothing
// is drawn; a screen space overlay canvas has its world units in screen pixels.
using StbImageSharp;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }
    public enum FilterMode { Bilinear }
    public enum TextureWrapMode { Clamp }
    public enum SpriteMeshType { FullRect }
    public enum RenderMode { ScreenSpaceOverlay }

    public class Texture2D : Object
    {
        public int width { get; private set; }
        public int height { get; private set; }
        public FilterMode filterMode;
        public TextureWrapMode wrapMode;
        private Color32[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color32[width * height];
        }

        public void SetPixels32(Color32[] colors) { _pixels = (Color32[])colors.Clone(); }

        public void Apply() { }

        // Decodes a PNG or JPG into the texture, resizing it to the image; false when it can't.
        public bool LoadImage(byte[] data)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
            }
            catch(System.Exception)
            {
                return false;
            }
            width = image.Width;
            height = image.Height;
            _pixels = new Color32[width * height];
            for(int i = 0; i < _pixels.Length; i++)
            {
                // Unity's rows run bottom up, the decoder's top down.
                int source = ((height - 1 - i / width) * width + i % width) * 4;
                _pixels[i] = new Color32(image.Data[source], image.Data[source + 1], image.Data[source + 2], image.Data[source + 3]);
            }
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Vector4 border { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, 0u, SpriteMeshType.FullRect, new Vector4(0f, 0f, 0f, 0f));
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            return new Sprite { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit, border = border };
        }
    }

    public class Material : Object
    {
        public Material(string name) { this.name = name; }
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Material material;
    }

    public class Camera : Behaviour
    {
    }

    public class Canvas : Behaviour
    {
        public float referencePixelsPerUnit = 100f;
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera;
    }

    public static class RectTransformUtility
    {
        // Only screen space overlay canvases are stood in, where world units are screen pixels.
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => new Vector2(worldPoint.x, worldPoint.y);
    }
}
