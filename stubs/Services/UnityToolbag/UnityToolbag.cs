// Working replacement for UnityToolbag and UnityToolbag.TextSource: the inspector attributes,
// FindByScenePath over the active scene's hierarchy, and the text table (TextSource) read from
// Resources/TextSource.json beside the game assembly, with TextSourceField setting a label's text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UnityToolbag
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ReorderableAttribute : PropertyAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class ReadOnlyAttribute : PropertyAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class LayerPropertyAttribute : PropertyAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SortingLayerAttribute : PropertyAttribute
    {
    }

    // Marks a string field holding a "Root/Child/Sub" path into the scene hierarchy.
    [AttributeUsage(AttributeTargets.Field)]
    public class ScenePathAttribute : PropertyAttribute
    {
    }

    public static class ScenePathExtension
    {
        // The object at "Root/Child/Sub" in the active scene (inactive objects included), or null.
        public static GameObject FindByScenePath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            string[] names = path.Trim('/').Split('/');
            foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
            {
                GameObject found = Find(root.transform, names, 0);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        static GameObject Find(Transform t, string[] names, int depth)
        {
            if (t.name != names[depth])
            {
                return null;
            }
            if (depth == names.Length - 1)
            {
                return t.gameObject;
            }
            for (int i = 0; i < t.childCount; i++)
            {
                GameObject found = Find(t.GetChild(i), names, depth + 1);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}

namespace UnityToolbag.TextSource
{
    [AttributeUsage(AttributeTargets.Field)]
    public class TextSourceIdAttribute : PropertyAttribute
    {
    }

    public class TextSource
    {
        static TextSource instance;
        static readonly Regex token = new Regex(@"\[([^\[\]]+)\]");
        readonly Dictionary<string, string> texts;

        static TextSource()
        {
            EngineHost.ResetHook += () => instance = null;
        }

        TextSource(Dictionary<string, string> texts)
        {
            this.texts = texts;
        }

        public static TextSource Instance => instance ?? (instance = new TextSource(LoadTable()));

        static Dictionary<string, string> LoadTable()
        {
            string path = Path.Combine(AppContext.BaseDirectory, "Resources", "TextSource.json");
            if (!File.Exists(path))
            {
                Debug.LogWarning("TextSource: no text table at " + path);
                return new Dictionary<string, string>();
            }
            return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>();
        }

        // The text for the id, or the fallback when the id is missing or its text is empty.
        public string GetText(string id, string fallback)
        {
            if (!string.IsNullOrEmpty(id) && texts.TryGetValue(id, out string text) && !string.IsNullOrEmpty(text))
            {
                return text;
            }
            return fallback;
        }

        // Replaces each "[id]" whose id is in the table by its text; other brackets stay as they are.
        public static string ParseLocalize(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            var table = Instance.texts;
            return token.Replace(text, m => table.TryGetValue(m.Groups[1].Value, out string value) ? value : m.Value);
        }

        // The price in the currency format of a .NET culture whose region uses that currency
        // (the current culture first, then English ones), else "<ISO> 0.00".
        public string GetCultureFormattedPrice(decimal price, string isoCurrencyCode)
        {
            CultureInfo best = null;
            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                if (Currency(culture) != isoCurrencyCode)
                {
                    continue;
                }
                if (best == null || (culture.TwoLetterISOLanguageName == "en" && best.TwoLetterISOLanguageName != "en"))
                {
                    best = culture;
                }
            }
            if (Currency(CultureInfo.CurrentCulture) == isoCurrencyCode && !string.IsNullOrEmpty(CultureInfo.CurrentCulture.Name))
            {
                best = CultureInfo.CurrentCulture;
            }
            return best != null
                ? price.ToString("C", best)
                : isoCurrencyCode + " " + price.ToString("0.00", CultureInfo.InvariantCulture);
        }

        static string Currency(CultureInfo culture)
        {
            try
            {
                return new RegionInfo(culture.Name).ISOCurrencySymbol;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }

    // Sets the text of the TMP_Text on its object from the text table.
    public class TextSourceField : MonoBehaviour
    {
        [SerializeField]
        protected string textId;

        void Start()
        {
            TextSourceUpdate();
        }

        public void TextSourceUpdate()
        {
            var tmp = GetComponent<TMPro.TMP_Text>();
            if (tmp != null)
            {
                tmp.text = TextSource.Instance.GetText(textId, tmp.text);
            }
        }
    }
}
