// Stand-in for Xamarin.Essentials.Implementation.SecureStorageImplementation (Xamarin.Essentials.Interfaces
// package). The values are kept in a JSON file, securestorage.json, in the app's data folder: the
// ALVORIA_DATA environment variable, else LocalApplicationData/AlvoRia.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Essentials.Interfaces;

namespace Xamarin.Essentials.Implementation
{
    public class SecureStorageImplementation : ISecureStorage
    {
        private static readonly object gate = new object();

        /// <summary>The folder that holds securestorage.json; the host or a test may set it.</summary>
        public static string DataFolder { get; set; } =
            Environment.GetEnvironmentVariable("ALVORIA_DATA") is { Length: > 0 } folder
                ? folder
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AlvoRia");

        public static string FilePath => Path.Combine(DataFolder, "securestorage.json");

        public Task<string> GetAsync(string key)
        {
            CheckKey(key);
            lock (gate)
            {
                return Task.FromResult(Load().TryGetValue(key, out var value) ? value : null);
            }
        }

        public Task SetAsync(string key, string value)
        {
            CheckKey(key);
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            lock (gate)
            {
                var values = Load();
                values[key] = value;
                Save(values);
            }

            return Task.CompletedTask;
        }

        public bool Remove(string key)
        {
            CheckKey(key);
            lock (gate)
            {
                var values = Load();
                if (!values.Remove(key))
                {
                    return false;
                }

                Save(values);
                return true;
            }
        }

        public void RemoveAll()
        {
            lock (gate)
            {
                Save(new Dictionary<string, string>());
            }
        }

        private static void CheckKey(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException(nameof(key));
            }
        }

        private static Dictionary<string, string> Load()
        {
            if (!File.Exists(FilePath))
            {
                return new Dictionary<string, string>();
            }

            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, string>();
        }

        private static void Save(Dictionary<string, string> values)
        {
            Directory.CreateDirectory(DataFolder);
            var temporary = FilePath + ".tmp";
            File.WriteAllText(temporary, JsonConvert.SerializeObject(values, Formatting.Indented));
            // Unlike Xamarin.Essentials, which keeps values in the platform's own storage, every
            // change here rewrites the whole JSON map. It is written to a .tmp file and then moved
            // over securestorage.json, so the file is replaced in one step.
            File.Move(temporary, FilePath, true);
        }
    }
}
