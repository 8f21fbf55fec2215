// Stand-in for TextMesh Pro's UI text: the text and its styling, kept but not drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { Center = 514 }

    [System.Flags]
    public enum FontStyles { Bold = 1 }

    public class TMP_FontAsset : Object
    {
    }

    public class TextMeshProUGUI : Graphic
    {
        public string text = "";
        public TMP_FontAsset font;
        public Material fontSharedMaterial;
        public TextAlignmentOptions alignment;
        public FontStyles fontStyle;
        public bool enableAutoSizing;
        public float fontSizeMin;
        public float fontSizeMax;
        public Vector4 margin;
    }
}
