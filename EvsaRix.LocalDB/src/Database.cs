/*
 * Persists DBModel objects as files in an "HHDB" folder under the user's Documents directory, one
 * file per object, named by its type's full name followed by its primary key. Set serializes a
 * model into that file, and GetAll and GetSingle find files by name pattern and deserialize them.
 * The Delete methods remove matching files. A static lock object serializes file reads and writes
 * across instances. Separately, the nested Encryption class derives one AES key and IV from a
 * secret kept in secure storage, and the stream helpers wrap caller streams with them.
 * GetNextTransactionID keeps a persistent counter in a file in Documents, outside that folder.
 */
using Microsoft.AppCenter.Crashes;
using Plugin.SecureStorage;
using Plugin.SecureStorage.Abstractions;
using Polenter.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace EvsaRix.LocalDB
{

    public class Database
    {

        /// <summary>
        /// Creates the shared instance on first access; the constructor stays public, so other
        /// instances can exist, and they use the same folder and the same static lock.
        /// </summary>
        public static Database Instance
        {
            get
            {
                if(_instance == null)
                {
                    _instance = new Database();
                }
                return _instance;
            }
        }

        /// <summary>
        /// true selects SharpSerializer's binary format; each instance has its own serializer, used
        /// only under the static lock in GetAll and Set.
        /// </summary>
        private SharpSerializer serializer = new SharpSerializer(true);

        private DirectoryInfo DBDir;

        private static object locker = new object();
        private static Database _instance = null;

        public Database()
        {
            DBDir = ValidateDataStore();
        }

        /// <summary>
        /// Only the model's primary key is read, so a bare model carrying just the key works as a
        /// query; SingleOrDefault gives null when no file matches or when the file fails to load,
        /// since GetAll yields null then.
        /// </summary>
        public T GetSingle<T>(T Model) where T : DBModel
        {
            return GetAll<T>(Model.GetPrimaryKey()).SingleOrDefault();
        }

        /// <summary>
        /// Works without an instance; the key is used as a GetFiles pattern, so passing "*" deletes
        /// every file whose name starts with the type's full name.
        /// </summary>
        public void Delete<T>(string PrimaryKey)
        {
            string DBKey = typeof(T).FullName + PrimaryKey;


            var Files = DBDir.GetFiles(DBKey);

            foreach(var file in Files)
            {
                file.Delete();
            }
        }

        public void Delete<T>(T Model) where T : DBModel
        {
            string DBKey = GenerateKey(Model);


            var Files = DBDir.GetFiles(DBKey);

            foreach (var file in Files)
            {
                file.Delete();
            }
        }

        /// <summary>
        /// The "*" pattern matches every file starting with the type's full name, e.g. "App.Order*"
        /// also matches "App.OrderLine3"; GetAll drops such files when they load as another type.
        /// </summary>
        public IEnumerable<T> GetAll<T>() where T: DBModel
        {
            return GetAll<T>("*");
        }

        public IEnumerable<T> GetAll<T>(T Model) where T: DBModel
        {
            return GetAll<T>("*");
        }

        /// <summary>
        /// Holds one encryptor and one decryptor for the whole process, built once by the static
        /// constructor on first use of either field.
        /// </summary>
        public static class Encryption
        {
            private static ISecureStorage LocalSecure;
            public static ICryptoTransform Encryptor;
            public static ICryptoTransform Decryptor;
            static Encryption()
            {
                LocalSecure = CrossSecureStorage.Current;
                // Because this runs in a static constructor, the exception surfaces as a
                // TypeInitializationException on the first use of Encryptor or Decryptor, and
                // every later use throws again.
                if (!CrossSecureStorage.IsSupported)
                {
                    throw new Exception("Encryption not possible app will crash");
                }
                else
                {
                    // The secret is generated once, as three random GUID strings joined, and
                    // reused on later runs so files written earlier can still be decrypted.
                    if (!LocalSecure.HasKey("HHID"))
                    {
                        LocalSecure.SetValue("HHID", (System.Guid.NewGuid().ToString() + System.Guid.NewGuid().ToString() + System.Guid.NewGuid().ToString()));
                    }

                    string filePassword = LocalSecure.GetValue("HHID", null);
                    AesManaged aes = new AesManaged();
                    // PBKDF2 output is consumed in order: with AesManaged's default 256-bit key
                    // and 128-bit block, the first 32 bytes become the key and the next 16 the IV,
                    // so every encrypted stream shares one key and IV.
                    var rgb = new Rfc2898DeriveBytes(filePassword, System.Text.Encoding.Unicode.GetBytes("SALT_PLACEHOLDER"));
                    var key = rgb.GetBytes(aes.KeySize >> 3);
                    var iv = rgb.GetBytes(aes.BlockSize >> 3);
                    Encryptor = aes.CreateEncryptor(key, iv);
                    Decryptor = aes.CreateDecryptor(key, iv);
                }

            }


        }

        /// <summary>
        /// Returns a read-mode stream that yields plaintext as the caller reads; disposing it also
        /// closes EncryptedFile.
        /// </summary>
        public Stream DecryptStream(Stream EncryptedFile)
        {

            return new CryptoStream(EncryptedFile, Encryption.Decryptor, CryptoStreamMode.Read);
        }

        public void WriteEncryptedFile(Stream file, Stream FileToEncryptTo)
        {
            CryptoStream cs = null;
            // Errors while encrypting are reported to App Center and not rethrown, so the caller
            // gets no sign of failure.
            try
            {
                cs = new CryptoStream(FileToEncryptTo, Encryption.Encryptor, CryptoStreamMode.Write);
                file.CopyTo(cs);
                
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                // Closing the CryptoStream writes the final padded block and also closes
                // FileToEncryptTo, which is how the file opened by the byte[] overload gets
                // closed.
                if(cs != null)
                {
                    cs.Flush();
                    cs.Close();
                }


            }
        }

        /// <summary>
        /// The caller must close the returned stream, or the last block is never written.
        /// </summary>
        public Stream EncryptStream(Stream FileToEncryptTo)
        {

            return new CryptoStream(FileToEncryptTo, Encryption.Encryptor, CryptoStreamMode.Write);
        }

        /// <summary>
        /// Reads the whole file into memory, so the returned stream no longer depends on the file
        /// and can be passed to DecryptStream.
        /// </summary>
        public MemoryStream GetEncryptedFile(string Path)
        {
            return new MemoryStream(File.ReadAllBytes(Path));
        }

        public void WriteEncryptedFile(byte[] fileBytes, string path)
        {
            Stream f = new MemoryStream(fileBytes);
            // Create truncates, so a shorter new file leaves no old bytes at its end.
            Stream FileToEncryptTo = File.Create(path);
            WriteEncryptedFile(f, FileToEncryptTo);
        }

        /// <summary>
        /// Each matching file yields one item: a loaded T, or null when the file deserializes to
        /// null or throws; files that load as a different type are skipped. Being an iterator, it
        /// touches the disk only as the caller enumerates.
        /// </summary>
        private IEnumerable<T> GetAll<T>(string PrimaryKey) where T : DBModel
        {
            string DBKey = typeof(T).FullName + PrimaryKey;


            var files = DBDir.GetFiles(DBKey);

            foreach (var file in files)
            {
                T Model = null;
                try
                {
                    // The shared static lock keeps this read from overlapping a Set within this
                    // process, across all instances.
                    lock (obj)
                    {
                        Stream fileread = file.OpenRead();
                        object Loaded = serializer.Deserialize(fileread);
                        fileread.Close();
                        if (Loaded != null && !(Loaded is T))
                        {
                            continue;
                        }
                        Model = (T)Loaded;
                    }

                }
                catch (Exception ex)
                {
                    // Only the inner exception is reported; an exception with no inner one goes
                    // unreported, and the file still yields null.
                    var errorm = ex.Message;
                    if (ex.InnerException != null)
                    {
                        var errorinerm = ex.InnerException.Message;
                        var errorinerst = ex.InnerException.StackTrace.ToString();
                        Crashes.TrackError(ex.InnerException);
                    }

                }


                yield return Model;
            }
        }
        private static readonly object obj = new object();

        public void Set<T>(T Model) where T : DBModel
        {
            // Uses the same name as GenerateKey, so Set overwrites the file that GetSingle and
            // Delete find for this model.
            string path = Path.Combine(DBDir.FullName, GenerateKey(Model));
            try
            {
                lock (obj)
                {
                    // Create truncates any old file; the retry also deletes the file first.
                    Stream writer = new FileStream(path, FileMode.Create);
                    serializer.Serialize(Model, writer);
                    writer.Flush();
                    writer.Close();
                }
            }
            catch (Exception ex)
            {
                // Fallback: the file is removed first, then written again; if this also fails,
                // both exceptions are reported and the model is not saved.
                try
                {
                    File.Delete(path);
                    lock (obj)
                    {
                        Stream writer = new FileStream(path, FileMode.OpenOrCreate);
                        serializer.Serialize(Model, writer);
                        writer.Flush();
                        writer.Close();
                    }
                }
                catch (Exception inex)
                {
                    Crashes.TrackError(ex);
                    Crashes.TrackError(inex);
                }
            }

        }



        /// <summary>
        /// No separator between the parts: type "App.Order" with key "12" gives the file name
        /// "App.Order12".
        /// </summary>
        private string GenerateKey<T>(T Model) where T: DBModel
        {
            return (Model.GetTypeName() + Model.GetPrimaryKey());
        }



        /// <summary>
        /// Runs once per instance from the constructor; CreateDirectory is only called when the
        /// folder is missing.
        /// </summary>
        private DirectoryInfo ValidateDataStore()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "HHDB");


            if (!Directory.Exists(path))
            {

                Directory.CreateDirectory(path);
            }

            return (new DirectoryInfo(path));
        }


        /// <summary>
        /// Removes only files directly in HHDB; the transaction counter lives in Documents itself,
        /// so numbering continues after this.
        /// </summary>
        public void DeleteAll()
        {
            foreach (string db in Directory.GetFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "HHDB")))
            {
                File.Delete(db);
            }
        }

        private static readonly object TransactionLockObj = new object();
        public long GetNextTransactionID()
        {
            long retvalue;

            // The static lock makes the read, increment and write one step for all callers in this
            // process, e.g. a file holding "5" returns 5 and leaves "6".
            lock (TransactionLockObj)
            {
                const string name = "TransactionCounter.cnt";
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), name);
                if (File.Exists(path))
                {
                    // A new file holds "1" plus a newline; long.TryParse accepts the trailing
                    // whitespace.
                    if (!long.TryParse(File.ReadAllText(path), out retvalue))
                    {
                        retvalue = 0;//Something is horribly wrong start from beginning
                    }
                    // After a failed parse the counter restarts: this call returns 0 and stores 1.
                    File.WriteAllText(path, (retvalue + 1).ToString());
                    return retvalue;
                }
                else
                {
                    using (var counterWriter = File.CreateText(path))
                    {
                        counterWriter.WriteLine("1");
                    }
                    // The first call writes "1" and returns 0, so the next call returns 1.
                    return 0;
                }
            }
        }
    }
}
