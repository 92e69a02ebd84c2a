// Stands in for TextMesh Pro (TMPro): text components that keep their text, colour and layout values; no rendering.
using System.Text.RegularExpressions;
using UnityEngine;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft, Top, TopRight, TopJustified, Left, Center, Right, Justified,
        BottomLeft, Bottom, BottomRight, BottomJustified, Baseline, Midline, Capline
    }

    public class TMP_FontAsset : ScriptableObject
    {
    }

    public class TMP_Text : MonoBehaviour
    {
        public string text = string.Empty;
        public Color color = Color.white;
        public float fontSize = 36f;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        public TMP_FontAsset font;

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        // Placeholder metrics: a glyph is half the font size wide, a line 1.2 times its height; rich-text tags take no room.
        public Vector2 GetPreferredValues(string sourceText, float width, float height)
        {
            float glyph = fontSize * 0.5f;
            float widest = 0f;
            int lines = 0;
            foreach (string paragraph in Regex.Replace(sourceText ?? string.Empty, "<[^>]*>", string.Empty).Split('\n'))
            {
                float line = 0f;
                lines++;
                foreach (string word in paragraph.Split(' '))
                {
                    float w = (line > 0f ? word.Length + 1 : word.Length) * glyph;
                    // Wrapping breaks only at spaces, unlike TMP, which measures from the font's
                    // glyph metrics: at fontSize 36 (glyph 18) and width 80, "ab cd" gives a line
                    // of 36, then 36 + 54 exceeds 80, so the result is (36, 86.4) for two lines.
                    if (line > 0f && line + w > width)
                    {
                        widest = Mathf.Max(widest, line);
                        lines++;
                        line = word.Length * glyph;
                    }
                    else
                    {
                        line += w;
                    }
                }
                widest = Mathf.Max(widest, line);
            }
            return new Vector2(Mathf.Min(widest, width), lines * fontSize * 1.2f);
        }
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
