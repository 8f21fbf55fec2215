/*
 * Draws two 64-pixel white rounded-rectangle textures on first request, a filled one and a 6-pixel
 * ring, and caches each as a sprite. Each pixel's alpha comes from its signed distance to the
 * shape's edge, which gives a one-pixel antialiased edge.
 */
using UnityEngine;

namespace BoplBotl
{
    // White rounded-rectangle sprites, filled and outlined, sliced at the corner radius so they
    // stretch to any size.
    internal static class RoundedSprites
    {
        public const int Size = 64;
        /// <summary>
        /// Read by OnlineBotButton to scale the corners; at 24 the two slices of 48 fit within the
        /// 64-pixel texture.
        /// </summary>
        public const int Radius = 24;
        private const int Outline = 6;

        private static Sprite _fill;
        private static Sprite _ring;

        public static Sprite Fill
        {
            // Built on the first read and reused; Unity's null check also rebuilds it once the
            // sprite has been destroyed.
            get { return _fill != null ? _fill : (_fill = Make(false)); }
        }

        public static Sprite Ring
        {
            get { return _ring != null ? _ring : (_ring = Make(true)); }
        }

        private static Sprite Make(bool ring)
        {
            var texture = new Texture2D(Size, Size, TextureFormat.RGBA32, false)
            {
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp,
            };
            var pixels = new Color32[Size * Size];
            for (int row = 0; row < Size; row++)
            {
                for (int column = 0; column < Size; column++)
                {
                    // Samples pixel centers, so the shape stays symmetric across all 64 rows and
                    // columns.
                    float distance = DistanceToRoundedRect(column + 0.5f, row + 0.5f);
                    float alpha = Coverage(distance);
                    if (ring)
                        alpha = Mathf.Min(alpha, 1f - Coverage(distance + Outline));
                    pixels[row * Size + column] = new Color32(255, 255, 255, (byte)Mathf.RoundToInt(alpha * 255f));
                }
            }
            texture.SetPixels32(pixels);
            texture.Apply();
            // Center pivot, 100 pixels per unit, FullRect mesh, and a Radius border on all four
            // sides for slicing.
            return Sprite.Create(texture, new Rect(0f, 0f, Size, Size), new Vector2(0.5f, 0.5f), 100f, 0u,
                SpriteMeshType.FullRect, new Vector4(Radius, Radius, Radius, Radius));
        }

        // Signed distance from a pixel center to the rounded rectangle's edge, negative inside.
        private static float DistanceToRoundedRect(float x, float y)
        {
            float half = Size / 2f;
            // Folds the point into one quadrant; dx and dy are how far it lies past the straight
            // edges, where the corner circle starts.
            float dx = Mathf.Abs(x - half) - (half - Radius);
            float dy = Mathf.Abs(y - half) - (half - Radius);
            float outside = new Vector2(Mathf.Max(dx, 0f), Mathf.Max(dy, 0f)).magnitude;
            float inside = Mathf.Min(Mathf.Max(dx, dy), 0f);
            // For pixel center (0.5, 0.5), dx = dy = 31.5 - 8 = 23.5, so outside is about 33.2 and
            // the distance about 9.2 beyond the corner.
            return outside + inside - Radius;
        }

        private static float Coverage(float signedDistance)
        {
            // A center 0.5 or more inside is opaque, one 0.5 or more outside is transparent, and
            // one on the edge is half.
            return Mathf.Clamp01(0.5f - signedDistance);
        }
    }
}
