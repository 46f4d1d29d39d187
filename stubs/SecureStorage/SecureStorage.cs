// Stand-in for Plugin.SecureStorage (the phone's keychain): the values are kept in one JSON file,
// SecureStorage.json, in the local app data folder.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Plugin.SecureStorage.Abstractions;

namespace Plugin.SecureStorage.Abstractions
{
    public interface ISecureStorage
    {
        string GetValue(string key, string defaultValue = null);

        bool SetValue(string key, string value);

        bool HasKey(string key);

        bool DeleteKey(string key);
    }
}

namespace Plugin.SecureStorage
{
    public static class CrossSecureStorage
    {
        public static bool IsSupported => true;

        public static ISecureStorage Current { get; } = new FileSecureStorage();
    }

    internal class FileSecureStorage : ISecureStorage
    {
        private readonly object locker = new object();

        /// <summary>
        /// The values go into this file as plain JSON text, unlike Plugin.SecureStorage, which
        /// keeps them in the platform's keychain or keystore; they can be read and edited in the
        /// file.
        /// </summary>
        private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SecureStorage.json");

        public string GetValue(string key, string defaultValue = null)
        {
            lock (locker)
            {
                return Read().TryGetValue(key, out var value) ? value : defaultValue;
            }
        }

        public bool SetValue(string key, string value)
        {
            lock (locker)
            {
                var values = Read();
                values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
                return true;
            }
        }

        public bool HasKey(string key)
        {
            lock (locker)
            {
                return Read().ContainsKey(key);
            }
        }

        public bool DeleteKey(string key)
        {
            lock (locker)
            {
                var values = Read();
                if (!values.Remove(key))
                {
                    return false;
                }
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
                return true;
            }
        }

        private static Dictionary<string, string> Read()
        {
            if (!File.Exists(FilePath))
            {
                return new Dictionary<string, string>();
            }
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, string>();
        }
    }
}
