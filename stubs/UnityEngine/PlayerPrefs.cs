// Stand-in for Unity's PlayerPrefs: kept in prefs.json in the data folder (env GAME_DATA_DIR), saved on every change (engine not available here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine;

public static class PlayerPrefs
{
    static Dictionary<string, JsonElement> thePrefs;

    internal static string DataDir
    {
        get
        {
            string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
            if (string.IsNullOrEmpty(dir))
                dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "puzzle-standin");
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    static string FilePath => Path.Combine(DataDir, "prefs.json");

    static Dictionary<string, JsonElement> Prefs
    {
        get
        {
            if (thePrefs == null)
                Load();
            return thePrefs;
        }
    }

    internal static void Load()
    {
        thePrefs = File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
            : new Dictionary<string, JsonElement>();
    }

    static void Set(string key, object value)
    {
        // Unity writes preferences to disk only on Save or when the application quits; here every
        // Set, and every DeleteKey that removes a key, rewrites the whole file at once.
        Prefs[key] = JsonSerializer.SerializeToElement(value);
        Save();
    }

    public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs)); }
    public static void SetInt(string key, int value) { Set(key, value); }
    public static void SetFloat(string key, float value) { Set(key, value); }
    public static void SetString(string key, string value) { Set(key, value ?? ""); }
    public static int GetInt(string key, int defaultValue = 0)
    {
        return Prefs.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int v) ? v : defaultValue;
    }
    public static float GetFloat(string key, float defaultValue = 0f)
    {
        return Prefs.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? e.GetSingle() : defaultValue;
    }
    public static string GetString(string key, string defaultValue = "")
    {
        return Prefs.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
    }
    public static void DeleteKey(string key) { if (Prefs.Remove(key)) Save(); }
}
