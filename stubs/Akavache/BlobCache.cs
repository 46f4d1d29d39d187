// Stand-in for Akavache's BlobCache.UserAccount: a key/value cache keeping each key as one JSON file
// under the app data folder, answering through IObservable as the callers expect.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using Newtonsoft.Json;

namespace Akavache
{
    public static class BlobCache
    {
        /// <summary>
        /// An unset ApplicationName falls back to the folder name "app" in this stub, whereas
        /// Akavache throws on reading ApplicationName until it has been set.
        /// </summary>
        public static string ApplicationName { get; set; }

        public static IBlobCache UserAccount { get; } = new FileBlobCache("UserAccount");
    }

    /// <summary>
    /// Each call does its work at once; the observable carries the result, or the failure (a key that
    /// is not there fails with KeyNotFoundException).
    /// </summary>
    public interface IBlobCache
    {
        /// <summary>
        /// Akavache's InsertObject also takes an optional absolute expiration time; this stub has
        /// none, so entries here never expire.
        /// </summary>
        IObservable<Unit> InsertObject<T>(string key, T value);

        IObservable<T> GetObject<T>(string key);

        IObservable<Unit> Invalidate(string key);

        IObservable<Unit> InvalidateObject<T>(string key);

        IObservable<Unit> InvalidateAll();
    }

    internal class FileBlobCache : IBlobCache
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
        private readonly object locker = new object();
        private readonly string name;

        public FileBlobCache(string name)
        {
            this.name = name;
        }

        // Read on every call, so an ApplicationName set later still counts.
        private string Folder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), BlobCache.ApplicationName ?? "app", name);

        private string FileFor(string key) => Path.Combine(Folder, Uri.EscapeDataString(key) + ".json");

        public IObservable<Unit> InsertObject<T>(string key, T value)
        {
            return Do(() =>
            {
                var json = JsonConvert.SerializeObject(value, typeof(T), Settings);
                lock (locker)
                {
                    Directory.CreateDirectory(Folder);
                    File.WriteAllText(FileFor(key), json);
                }
                return Unit.Default;
            });
        }

        public IObservable<T> GetObject<T>(string key)
        {
            return Do(() =>
            {
                string json;
                lock (locker)
                {
                    var path = FileFor(key);
                    if (!File.Exists(path))
                    {
                        throw new KeyNotFoundException($"The key {key} is not in the cache.");
                    }
                    json = File.ReadAllText(path);
                }
                return JsonConvert.DeserializeObject<T>(json, Settings);
            });
        }

        public IObservable<Unit> Invalidate(string key)
        {
            return Do(() =>
            {
                lock (locker)
                {
                    var path = FileFor(key);
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                }
                return Unit.Default;
            });
        }

        public IObservable<Unit> InvalidateObject<T>(string key) => Invalidate(key);

        public IObservable<Unit> InvalidateAll()
        {
            return Do(() =>
            {
                lock (locker)
                {
                    if (Directory.Exists(Folder))
                    {
                        foreach (var file in Directory.GetFiles(Folder, "*.json"))
                        {
                            File.Delete(file);
                        }
                    }
                }
                return Unit.Default;
            });
        }

        private static IObservable<T> Do<T>(Func<T> work)
        {
            try
            {
                return Observable.Return(work());
            }
            catch (Exception e)
            {
                return Observable.Throw<T>(e);
            }
        }
    }
}
