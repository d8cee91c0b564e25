// Plain stand-in for TextMesh Pro: text components holding their text, a font asset with a
// character set, preferred sizes from a fixed glyph size (fontSize/2 wide, fontSize high) and a
// text info with one quad per visible character. Nothing is rasterised.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
        /// <summary>The characters the font has glyphs for; basic Latin (U+0020..U+007E) by default.</summary>
        public string characterSet = BasicLatin();

        static string BasicLatin()
        {
            var chars = new char[0x7F - 0x20];
            for (int i = 0; i < chars.Length; i++) chars[i] = (char)(0x20 + i);
            return new string(chars);
        }

        /// <summary>True when every character of the text is in the font.</summary>
        public bool HasCharacters(string text)
        {
            if (text == null) return false;
            foreach (char c in text)
            {
                if (characterSet == null || characterSet.IndexOf(c) < 0) return false;
            }
            return true;
        }
    }

    public struct TMP_CharacterInfo
    {
        public bool isVisible;
        public int vertexIndex;
        public int materialReferenceIndex;
        public float baseLine;
        public Vector3 bottomLeft;
        public Vector3 topLeft;
        public Vector3 topRight;
        public Vector3 bottomRight;
    }

    public struct TMP_MeshInfo
    {
        /// <summary>Four per visible character: bottom-left, top-left, top-right, bottom-right.</summary>
        public Vector3[] vertices;
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_MeshInfo[] meshInfo = { new TMP_MeshInfo { vertices = new Vector3[0] } };
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected float m_fontSize = 36;

        static TMP_FontAsset defaultFont;
        TMP_TextInfo m_textInfo;
        Bounds m_bounds;

        static TMP_Text()
        {
            EngineHost.ResetHook += () => defaultFont = null;
        }

        public string text
        {
            get => m_text;
            set
            {
                if (m_text == value) return;
                m_text = value;
                MarkChanged();
            }
        }

        /// <summary>A shared basic Latin font when none is set.</summary>
        public TMP_FontAsset font
        {
            get
            {
                if (m_fontAsset != null) return m_fontAsset;
                if (defaultFont == null) defaultFont = ScriptableObject.CreateInstance<TMP_FontAsset>();
                return defaultFont;
            }
        }

        /// <summary>
        /// Set when the text needs laying out again: like TMP, the layout is redone when the UI
        /// rebuilds its changed graphics at the end of the frame, or by ForceMeshUpdate.
        /// </summary>
        public bool havePropertiesChanged { get; set; } = true;

        void MarkChanged()
        {
            havePropertiesChanged = true;
            SetAllDirty();
        }

        public TMP_TextInfo textInfo => m_textInfo ?? (m_textInfo = new TMP_TextInfo());

        /// <summary>Local bounds of the character quads of the last layout.</summary>
        public Bounds bounds => m_bounds;

        /// <summary>
        /// Lays the text out again: one quad per visible character, left to right, each line
        /// centred on the rect's centre and wrapped at its width.
        /// </summary>
        public void ForceMeshUpdate()
        {
            string s = m_text ?? "";
            float w = m_fontSize * 0.5f, h = m_fontSize;
            RectTransform rt = rectTransform;
            Rect r = rt != null ? rt.rect : new Rect(0, 0, 0, 0);
            var lineOf = new int[s.Length];
            var colOf = new int[s.Length];
            var widths = new List<int>();
            Layout(s, r.width, w, lineOf, colOf, widths);

            int visible = 0;
            foreach (char c in s)
            {
                if (!char.IsWhiteSpace(c)) visible++;
            }
            var info = textInfo;
            var verts = new Vector3[visible * 4];
            info.characterCount = s.Length;
            info.characterInfo = new TMP_CharacterInfo[s.Length];
            info.meshInfo[0].vertices = verts;

            float top = r.center.y + widths.Count * h * 0.5f;
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            for (int i = 0, v = 0; i < s.Length; i++)
            {
                int line = lineOf[i];
                float lineTop = top - line * h;
                float x = r.center.x - widths[line] * w * 0.5f + colOf[i] * w;
                var ci = new TMP_CharacterInfo
                {
                    isVisible = !char.IsWhiteSpace(s[i]),
                    vertexIndex = v,
                    baseLine = lineTop - 0.8f * h,
                    bottomLeft = new Vector3(x, lineTop - h, 0),
                    topLeft = new Vector3(x, lineTop, 0),
                    topRight = new Vector3(x + w, lineTop, 0),
                    bottomRight = new Vector3(x + w, lineTop - h, 0),
                };
                if (ci.isVisible)
                {
                    verts[v++] = ci.bottomLeft;
                    verts[v++] = ci.topLeft;
                    verts[v++] = ci.topRight;
                    verts[v++] = ci.bottomRight;
                    minX = Math.Min(minX, x);
                    maxX = Math.Max(maxX, x + w);
                    minY = Math.Min(minY, lineTop - h);
                    maxY = Math.Max(maxY, lineTop);
                }
                info.characterInfo[i] = ci;
            }
            m_bounds = visible == 0
                ? new Bounds(Vector3.zero, Vector3.zero)
                : new Bounds(new Vector3((minX + maxX) * 0.5f, (minY + maxY) * 0.5f, 0), new Vector3(maxX - minX, maxY - minY, 0));
            havePropertiesChanged = false;
        }

        /// <summary>The vertices edited in textInfo.meshInfo become the mesh; they stay until the next layout.</summary>
        public void UpdateVertexData()
        {
            SetVerticesDirty();
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            if (havePropertiesChanged) ForceMeshUpdate();
            vh.Clear();
            var verts = textInfo.meshInfo[0].vertices;
            for (int i = 0; i + 3 < verts.Length; i += 4)
            {
                for (int k = 0; k < 4; k++) vh.AddVert(verts[i + k], color, new Vector2(k >= 2 ? 1 : 0, k == 1 || k == 2 ? 1 : 0));
                vh.AddTriangle(i, i + 1, i + 2);
                vh.AddTriangle(i + 2, i + 3, i);
            }
        }

        /// <summary>Size of the text laid out with lines wrapped at width (when width &gt; 0).</summary>
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            if (string.IsNullOrEmpty(text)) return Vector2.zero;
            var widths = new List<int>();
            Layout(text, width, m_fontSize * 0.5f, null, null, widths);
            int most = 0;
            foreach (int n in widths) most = Math.Max(most, n);
            return new Vector2(most * m_fontSize * 0.5f, widths.Count * m_fontSize);
        }

        // Gives each character its line and column; lines break at '\n' and, when width > 0,
        // before a word that would pass the width (a word longer than a line is cut). widths
        // gets each line's length in columns up to its last non-space character.
        static void Layout(string s, float width, float glyph, int[] lineOf, int[] colOf, List<int> widths)
        {
            int max = width > 0 && glyph > 0 ? Math.Max(1, (int)(width / glyph + 1e-3f)) : 0;
            int line = 0, col = 0, used = 0;
            for (int i = 0; i < s.Length; i++)
            {
                char ch = s[i];
                if (max > 0 && col > 0 && ch != ' ' && ch != '\n')
                {
                    bool wordStart = s[i - 1] == ' ';
                    int len = 1;
                    while (wordStart && i + len < s.Length && s[i + len] != ' ' && s[i + len] != '\n') len++;
                    if (wordStart ? col + len > max : col >= max)
                    {
                        widths.Add(used);
                        line++;
                        col = used = 0;
                    }
                }
                if (lineOf != null)
                {
                    lineOf[i] = line;
                    colOf[i] = col;
                }
                if (ch == '\n')
                {
                    widths.Add(used);
                    line++;
                    col = used = 0;
                    continue;
                }
                col++;
                if (!char.IsWhiteSpace(ch)) used = col;
            }
            widths.Add(used);
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected string m_Text = "";
        [SerializeField] protected OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        /// <summary>Setting a different text shows it on the text component and raises onValueChanged.</summary>
        public string text
        {
            get => m_Text;
            set
            {
                value = value ?? "";
                if (m_Text == value) return;
                m_Text = value;
                if (m_TextComponent != null) m_TextComponent.text = value;
                m_OnValueChanged.Invoke(value);
            }
        }
    }
}
