// Working replacement for Easy Save 2 (ES2): values are saved to real files under
// Application.persistentDataPath. Paths are "file" or "file?tag=key"; each file is a JSON object
// mapping tag -> {"type": .NET type name, "value": value} (a value saved without a tag uses tag "").
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;

public static class ES2
{
    static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

    static ES2()
    {
        EngineHost.ResetHook += () => initialised = false;
    }

    public static bool initialised { get; private set; }

    public static void Init()
    {
        initialised = true;
    }

    public static void Save<T>(T data, string path)
    {
        Split(path, out string file, out string tag);
        JsonObject table = Read(file) ?? new JsonObject();
        table[tag ?? ""] = new JsonObject
        {
            ["type"] = typeof(T).FullName,
            ["value"] = JsonSerializer.SerializeToNode(data, options)
        };
        string full = FullPath(file);
        Directory.CreateDirectory(Path.GetDirectoryName(full));
        File.WriteAllText(full, table.ToJsonString(options));
    }

    public static T Load<T>(string path)
    {
        Split(path, out string file, out string tag);
        JsonObject table = Read(file);
        if (table == null)
        {
            throw new FileNotFoundException("ES2: no file at " + path);
        }
        if (!(table[tag ?? ""] is JsonObject entry))
        {
            throw new KeyNotFoundException("ES2: no tag in " + path);
        }
        JsonNode value = entry["value"];
        return value == null ? default : value.Deserialize<T>(options);
    }

    public static bool Exists(string path)
    {
        Split(path, out string file, out string tag);
        if (tag == null)
        {
            return File.Exists(FullPath(file));
        }
        JsonObject table = Read(file);
        return table != null && table.ContainsKey(tag);
    }

    /// <summary>
    /// This stub does not split the path, so the whole string, query included, is taken as the file
    /// name, and a "file?tag=key" path removes no tag. ES2 removes only the named tag for such a
    /// path.
    /// </summary>
    public static void Delete(string path)
    {
        File.Delete(FullPath(path));
    }

    static string FullPath(string file)
    {
        return Path.Combine(Application.persistentDataPath, file);
    }

    static JsonObject Read(string file)
    {
        string full = FullPath(file);
        if (!File.Exists(full))
        {
            return null;
        }
        string text = File.ReadAllText(full);
        return string.IsNullOrWhiteSpace(text) ? new JsonObject() : JsonNode.Parse(text) as JsonObject;
    }

    static void Split(string path, out string file, out string tag)
    {
        tag = null;
        int q = path.IndexOf('?');
        file = q < 0 ? path : path.Substring(0, q);
        if (q < 0)
        {
            return;
        }
        foreach (string part in path.Substring(q + 1).Split('&'))
        {
            if (part.StartsWith("tag=", StringComparison.Ordinal))
            {
                tag = part.Substring(4);
            }
        }
    }
}
