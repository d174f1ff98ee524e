/*
 * Downloads images over HTTP with an authorization ticket and turns the bytes into Xamarin.Forms
 * image sources, keeping each download on disk for a short time. SourceAsync and Source each build
 * a new CachedHttpClient. That client hashes the URL into a file name and asks FileCache whether a
 * fresh copy exists; on a hit it reads the file, otherwise it downloads and writes the file.
 * FileCache keeps one folder per group under the Personal special folder and clears out expired
 * files whenever it is constructed.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using NorroTec.Core.Data;

namespace NorroTec.Core.Base
{
    public class ImageUtility
    {
        protected static string _ticket;
        /// <summary>
        /// Fetches a new ticket through DataAuthentication on every read and also stores it in
        /// _ticket; each CachedHttpClient construction reads it once.
        /// </summary>
        private static string Ticket
        {
            get
            {
                DataAuthentication dataAuth = new DataAuthentication();
                _ticket = dataAuth.GetAuthentication().Ticket;
                return _ticket;
            }
        }

        protected static HttpClient httpClient;

        protected static CachedHttpClient client;
        /// <summary>
        /// Any failure (bad URL, network error, timeout) is written to the console and yields null,
        /// so callers must handle a null source. The static client field is replaced on every call.
        /// </summary>
        public static async Task<ImageSource> SourceAsync(string url)
        {
            try
            {
                client = new CachedHttpClient();

                var bits = await client.GetAsync(new Uri(url));
                // The factory builds a new MemoryStream over the same byte array each time the
                // image asks for a stream, so the data can be read more than once.
                return ImageSource.FromStream(() => new MemoryStream(bits));
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex?.Message);
            }

            return null;

        }

        /// <summary>
        /// Same flow as SourceAsync, but it blocks on the download task's Result until the bytes
        /// arrive or the task fails.
        /// </summary>
        public static ImageSource Source(string url)
        {
            try
            {
                client = new CachedHttpClient();
                
                var bits = client.GetAsync(new Uri(url));
                return ImageSource.FromStream(() => new MemoryStream(bits.Result));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex?.Message);
            }

            return null;

        }

        /// <summary>
        /// Wraps one HttpClient with a file cache keyed by URL hash; the cache duration sets both
        /// file freshness and which old files FileCache deletes at construction.
        /// </summary>
        public class CachedHttpClient
        {
            readonly FileCache store;
            readonly HttpClient http;
            readonly TimeSpan cacheDuration;

            public string CacheName { get; protected set; }
            /// <summary>
            /// Defaults to a 120-second freshness window in the "Images" group.
            /// </summary>
            public CachedHttpClient() : this(TimeSpan.FromSeconds(120), "Images") { }
            public CachedHttpClient(TimeSpan cacheDuration, string cacheName = "Images")
            {
                this.cacheDuration = cacheDuration;
                this.CacheName = cacheName;

                http = new HttpClient();
                // The ticket is captured once here, so a client keeps sending the ticket it was
                // built with.
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("ValberioToken", Ticket);
                http.Timeout = new TimeSpan(0, 0, 120);
                // Building the FileCache deletes files in the group older than cacheDuration
                // before this client makes any request.
                store = new FileCache(cacheDuration, cacheName);

                
            }

            public bool HasLocallyCachedCopy(Uri uri)
            {
                // The cache key is a hash of the whole URL, query string included, so different URLs
                // that end in the same file name have an entry each.
                var filename = CacheKey(uri);
                var lastWrite = store.LastWrite(filename);

                if (!lastWrite.HasValue)
                    return false;

                // Fresh through the boundary: with 120 seconds, a file written at time T counts as
                // cached up to and including T + 120 s.
                return lastWrite.Value + cacheDuration >= DateTime.UtcNow;
            }

            /// <summary>
            /// Returns cached bytes while they are fresh; otherwise it downloads the body and
            /// overwrites the cache file, which also resets its last-write time.
            /// </summary>
            public async Task<byte[]> GetAsync(Uri uri)
            {
                var filename = CacheKey(uri);
                if (HasLocallyCachedCopy(uri))
                    return store.Read(filename);

                using (var r = await http.GetAsync(uri))
                {
                    var result = await r.Content.ReadAsByteArrayAsync();
                    store.Write(filename, result);
                    return result;
                }
            }

            /// <summary>
            /// UTF-8 bytes of the absolute URI go through SHA-256, giving 32 bytes; BitConverter
            /// writes them as uppercase hex pairs joined by dashes, and removing the dashes leaves
            /// a 64-character file name.
            /// </summary>
            static string CacheKey(Uri uri)
            {
                using (var sha = SHA256.Create())
                    return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(uri.AbsoluteUri))).Replace("-", "");
            }
        }
        public class FileCache
        {
            public string Group { get; protected set; }

            /// <summary>
            /// One lock per FileCache instance, so two instances over the same group do not
            /// serialize against each other.
            /// </summary>
            public object _syncLock = new object();

            public FileCache(TimeSpan duration, string cacheGroup = "Images")
            {
                Group = cacheGroup;
                RemoveExpired(duration);
            }

            public void Remove(string fname)
            {
                if (Exists(fname))
                {
                    var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                                              Group);
                    var fpath = Path.Combine(folder, fname);
                    lock (_syncLock)
                    {
                        File.Delete(fpath);
                    }
                }
            }
            /// <summary>
            /// Deletes the specified folder
            /// </summary>
            public void Clear()
            {
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                                          Group);
                lock (_syncLock)
                {
                    Directory.Delete(folder);
                }
            }

            /// <summary>
            /// Directory.GetFiles returns full paths, and Path.Combine returns its second argument
            /// when that is rooted, so Remove and Exists still resolve these paths correctly.
            /// </summary>
            public void RemoveExpired(TimeSpan cacheTime)
            {
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                                          Group);
                if (!Directory.Exists(folder))
                    return;

                string[] files;
                lock (_syncLock)
                {
                    files = Directory.GetFiles(folder);
                }
                foreach (var f in files)
                {
                    // Strictly older than cacheTime: a file exactly cacheTime old survives this
                    // pass.
                    if (new FileInfo(f).LastWriteTimeUtc + cacheTime < DateTime.UtcNow)
                        Remove(f);
                }
            }

            public bool Exists(string fname)
            {
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                                          Group);
                if (!Directory.Exists(folder))
                    return false;

                if (!File.Exists(Path.Combine(folder, fname)))
                    return false;

                return true;
            }

            /// <summary>
            /// Returns null when the folder or file is missing; this is how HasLocallyCachedCopy
            /// detects a cache miss.
            /// </summary>
            public DateTime? LastWrite(string fname)
            {
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                                          Group);
                if (!Directory.Exists(folder))
                    return null;

                if (!File.Exists(Path.Combine(folder, fname)))
                    return null;

                return File.GetLastWriteTimeUtc(Path.Combine(folder, fname));
            }

            /// <summary>
            /// The group folder is created on the first write; an existing file with the same name
            /// is overwritten.
            /// </summary>
            public void Write(string fname, byte[] data)
            {
                lock (_syncLock)
                {
                    var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                                              Group);
                    if (!Directory.Exists(folder))
                        Directory.CreateDirectory(folder);
                    File.WriteAllBytes(Path.Combine(folder, fname), data);
                }
            }
            /// <summary>
            /// Returns null rather than throwing when the folder or file is missing.
            /// </summary>
            public byte[] Read(string fname)
            {
                lock (_syncLock)
                {
                    var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                                              Group);
                    if (!Directory.Exists(folder))
                        return null;

                    var fpath = Path.Combine(folder, fname);
                    if (!File.Exists(fpath))
                        return null;

                    return File.ReadAllBytes(fpath);
                }
            }
        }
    }
}
