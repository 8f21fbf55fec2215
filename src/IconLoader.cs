using System.IO;
using System.Reflection;
using UnityEngine;

namespace BoplBotl
{
    internal static class IconLoader
    {
        // Loads an embedded PNG as a sprite drawn at the fallback's size, or returns the fallback if it can't.
        public static Sprite Load(string resourceName, Sprite fallback)
        {
            using(Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if(stream == null)
                {
                    Plugin.Log.LogError("No embedded resource called " + resourceName);
                    return fallback;
                }

                // The whole resource is read into one array the size of the stream.
                byte[] bytes = new byte[stream.Length];
                stream.Read(bytes, 0, bytes.Length);
                // The 2 by 2 size is only a placeholder; LoadImage resizes the texture to the
                // image.
                var texture = new Texture2D(2, 2);
                if(!texture.LoadImage(bytes))
                {
                    Plugin.Log.LogError(resourceName + " isn't a valid PNG");
                    return fallback;
                }

                // Scaled so the new sprite covers the same area as the fallback.
                float pixelsPerUnit = fallback.pixelsPerUnit * texture.width / fallback.rect.width;
                return Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), pixelsPerUnit);
            }
        }
    }
}
