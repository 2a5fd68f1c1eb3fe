// Stand-in for Unity's UI image and TextMesh Pro text, which cannot be had here. They hold
// what is set on them; nothing is drawn.
using UnityEngine;

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public enum Type { Sliced }

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public bool preserveAspect { get; set; }
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions { MidlineLeft }
    public enum TextWrappingModes { NoWrap }
    public enum TextOverflowModes { Overflow }

    public class TMP_FontAsset : ScriptableObject { }

    public class TMP_Text : Behaviour
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public TextWrappingModes textWrappingMode { get; set; }
        public TextOverflowModes overflowMode { get; set; }
        public bool raycastTarget { get; set; } = true;
    }

    public class TextMeshProUGUI : TMP_Text { }
}
