// Stands in for Xamarin.Essentials Preferences and SecureStorage: key/value pairs kept in JSON files
// (preferences.json, securestorage.json) in the app-data folder, so a later start sees them.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using PluginStandIns;

namespace Xamarin.Essentials
{
    // Values keep their JSON type; one read as another type gives the default.
    internal class JsonStore
    {
        readonly string name;
        string path;
        Dictionary<string, JsonElement> map;
        public JsonStore(string name) => this.name = name;

        Dictionary<string, JsonElement> Map()
        {
            var p = Path.Combine(Screen.DataFolder, name);
            if (p != path)
            {
                path = p;
                map = File.Exists(p) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(p)) : new Dictionary<string, JsonElement>();
            }
            return map;
        }

        public bool Has(string key) { lock (this) return Map().ContainsKey(key); }

        public T Get<T>(string key, T defaultValue)
        {
            lock (this)
            {
                if (!Map().TryGetValue(key, out var e)) return defaultValue;
                try { return e.Deserialize<T>(); } catch (JsonException) { return defaultValue; }
            }
        }

        public void Set<T>(string key, T value)
        {
            lock (this)
            {
                if (value == null) Map().Remove(key); else Map()[key] = JsonSerializer.SerializeToElement(value);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonSerializer.Serialize(map));
            }
        }
    }

    public static class Preferences
    {
        static readonly JsonStore store = new JsonStore("preferences.json");
        public static string Get(string key, string defaultValue) => store.Get(key, defaultValue);
        public static bool Get(string key, bool defaultValue) => store.Get(key, defaultValue);
        public static void Set(string key, string value) => store.Set(key, value);
        public static void Set(string key, bool value) => store.Set(key, value);
        public static void Remove(string key) => store.Set<string>(key, null);
        public static bool ContainsKey(string key) => store.Has(key);
    }

    public static class SecureStorage
    {
        static readonly JsonStore store = new JsonStore("securestorage.json");
        public static Task<string> GetAsync(string key) => Task.FromResult(store.Get<string>(key, null));
        /// <summary>
        /// The value is kept as plain JSON text here, unlike Essentials, which uses the platform
        /// keychain or keystore; a null value removes the key, where Essentials throws
        /// ArgumentNullException.
        /// </summary>
        public static Task SetAsync(string key, string value) { store.Set(key, value); return Task.CompletedTask; }
    }
}
