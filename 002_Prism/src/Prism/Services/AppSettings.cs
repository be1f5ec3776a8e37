/*
 * Keeps string settings in a JSON file under the user's local application data folder, read once
 * into a shared in-memory dictionary. Load fills that cache with double-checked locking. Set
 * changes the cache and rewrites the whole file under the same lock, while Get and ContainsKey
 * read the cache without locking. A missing or malformed file gives an empty store, and failed
 * writes are ignored, so a change may live only in memory.
 */
using System.IO;
using System.Text.Json;

namespace PRISM.Services;

/// <summary>
/// Simple JSON-backed key/value store at %LOCALAPPDATA%\PRISM\settings.json.
/// </summary>
internal static class AppSettings
{
    private static readonly string _path = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "PRISM", "settings.json");

    private static Dictionary<string, string> _cache;
    private static readonly object _lock = new();

    private static Dictionary<string, string> Load()
    {
        if (_cache != null) return _cache;
        lock (_lock)
        {
            // The second check stops a thread that waited on the lock from reloading over a cache
            // another thread has just filled.
            if (_cache != null) return _cache;
            try
            {
                _cache = File.Exists(_path)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(_path)) ?? new()
                    : new Dictionary<string, string>();
            }
            catch { _cache = new Dictionary<string, string>(); }
            return _cache;
        }
    }

    private static void Save()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, JsonSerializer.Serialize(_cache));
        }
        catch { }
    }

    public static string? Get(string key)
    {
        Load().TryGetValue(key, out var v);
        return v;
    }

    public static void Set(string key, string? value)
    {
        lock (_lock)
        {
            var d = Load();
            // A null value deletes the key instead of storing null.
            if (value == null) d.Remove(key);
            else d[key] = value;
            Save();
        }
    }

    public static bool ContainsKey(string key) => Load().ContainsKey(key);
}
