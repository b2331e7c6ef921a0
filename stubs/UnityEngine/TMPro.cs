// Stand-in for the Unity engine (not Unity's code): TextMeshPro text components and their text info.
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>Counts for a text without layout: characters after removing rich-text tags, and lines split at line breaks.</summary>
    public class TMP_TextInfo
    {
        public int characterCount;
        public int lineCount;

        static readonly Regex Tag = new Regex("<[^<>]*>");

        internal static TMP_TextInfo Measure(string text)
        {
            var info = new TMP_TextInfo();
            if (string.IsNullOrEmpty(text)) return info;
            string visible = Tag.Replace(Regex.Replace(text, "<br>", "\n", RegexOptions.IgnoreCase), "");
            int lines = 1;
            var chars = new StringBuilder();
            foreach (char c in visible)
            {
                if (c == '\r') continue;
                if (c == '\n') lines++;
                chars.Append(c);
            }
            info.characterCount = chars.Length;
            info.lineCount = lines;
            return info;
        }
    }

    public abstract class TMP_Text : Graphic
    {
        [SerializeField] string m_text = "";
        [SerializeField] int m_maxVisibleCharacters = 99999;
        TMP_TextInfo info;
        string measured;

        public virtual string text
        {
            get => m_text;
            set => m_text = value ?? "";
        }

        public int maxVisibleCharacters
        {
            get => m_maxVisibleCharacters;
            set => m_maxVisibleCharacters = value;
        }

        /// <summary>Counts for the current text.</summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                if (info == null || measured != m_text)
                {
                    info = TMP_TextInfo.Measure(m_text);
                    measured = m_text;
                }
                return info;
            }
        }

        public void ForceMeshUpdate() { info = null; }

        /// <summary>40 units per line.</summary>
        public float preferredHeight => textInfo.lineCount * 40f;
    }

    public class TextMeshProUGUI : TMP_Text { }
}
