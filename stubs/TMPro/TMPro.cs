// Stand-in for TextMeshPro (TMP_Text, TextMeshProUGUI, TextMeshPro, FontStyles): keeps what is set; preferred
// sizes are estimated from the text without tags (width: longest line * fontSize * 0.5, height: lines * fontSize).
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        UpperCase = 16
    }

    public abstract class TMP_Text : Graphic
    {
        public string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }
        public int maxVisibleCharacters { get; set; } = 99999;

        public float alpha
        {
            get => color.a;
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }

        public float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (string line in Lines())
                {
                    longest = Math.Max(longest, line.Length);
                }
                // The width ignores fontStyle, maxVisibleCharacters and the font's glyphs, which
                // TextMesh Pro measures. "ab<b>cde</b>" at size 36 gives 5 * 36 * 0.5 = 90.
                return longest * fontSize * 0.5f;
            }
        }

        public float preferredHeight => Lines().Length * fontSize;

        string[] Lines()
        {
            if (string.IsNullOrEmpty(text))
            {
                return new string[0];
            }
            string plain = Regex.Replace(Regex.Replace(text, "<br>", "\n", RegexOptions.IgnoreCase), "<[^>]*>", "");
            return plain.Split('\n');
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }
}
