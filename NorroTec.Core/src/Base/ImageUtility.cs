/*
 * Fetches images by URL for Xamarin.Forms and keeps their bytes as files in a folder under the
 * user's documents directory. SourceAsync and Source build a CachedHttpClient, which sends the
 * ticket in an Authorization header. The client asks a FileCache whether a copy younger than the
 * cache duration exists. If one does, the bytes come from disk; otherwise they are downloaded and
 * written back. Building a client also builds a FileCache, which first deletes files older than
 * the duration.
 */
using NorroTec.Core.Data;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NorroTec.Core.Base
{
    public class ImageUtility
    {
        protected static string _ticket;
        /// <summary>
        /// Each read builds a new DataAuthentication and fetches the ticket again, storing the
        /// latest value in _ticket as well as returning it.
        /// </summary>
        private static string Ticket
        {
            get
            {
                _ticket = new DataAuthentication().GetAuthentication().Ticket;
                return _ticket;
            }
        }

        protected static HttpClient httpClient;
        protected static CachedHttpClient client;

        /// <summary>
        /// Each call replaces the shared static client with a new one, so each call reads the
        /// ticket again and prunes the cache. Any exception is written to the console and the
        /// caller gets null.
        /// </summary>
        public static async Task<ImageSource> SourceAsync(string url)
        {
            try
            {
                client = new CachedHttpClient();

                byte[] bits = await client.GetAsync(new Uri(url));
                return ImageSource.FromStream(() => new MemoryStream(bits));
            }
            catch(Exception e)
            {
                Console.WriteLine(e?.Message);
            }
            return null;
        }

        public static ImageSource Source(string url)
        {
            try
            {
                client = new CachedHttpClient();

                // The task is not awaited here; its Result is read only when the returned
                // ImageSource opens the stream, blocking that thread until the bytes arrive.
                Task<byte[]> bits = client.GetAsync(new Uri(url));
                return ImageSource.FromStream(() => new MemoryStream(bits.Result));
            }
            catch(Exception e)
            {
                Console.WriteLine(e?.Message);
            }
            return null;
        }

        public class CachedHttpClient
        {
            readonly FileCache store;
            readonly HttpClient http;
            readonly TimeSpan cacheDuration;
            public string CacheName { get; protected set; }

            public CachedHttpClient() : this(TimeSpan.FromSeconds(120), "Images")
            {
            }

            /// <summary>
            /// With the default constructor, files live in an "Images" folder under the documents
            /// directory for 120 seconds.
            /// </summary>
            public CachedHttpClient(TimeSpan cacheDuration, string cacheName = "Images")
            {
                this.cacheDuration = cacheDuration;
                CacheName = cacheName;

                this.http = new HttpClient();
                // Every request carries the ticket in the Authorization header under the
                // "ValberioToken" scheme.
                this.http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("ValberioToken", Ticket);
                this.http.Timeout = new TimeSpan(0, 0, 120);
                store = new FileCache(cacheDuration, cacheName);
            }

            /// <summary>
            /// The cache key is a hash of the whole URL, so two URLs ending in the same file name
            /// have an entry each.
            /// </summary>
            public bool HasLocallyCachedCopy(Uri uri)
            {
                var fname = CacheKey(uri);

                var lastWrite = store.LastWrite(fname);

                if (!lastWrite.HasValue)
                    return false;

                // Example with a 120 s duration: a file written at 10:00:00 counts as fresh
                // through 10:02:00 and as stale at any moment after that.
                if (lastWrite.Value + cacheDuration < DateTime.UtcNow)
                    return false;

                return true;
            }

            public async Task<byte[]> GetAsync(Uri uri)
            {
                var filename = CacheKey(uri);

                // A fresh copy skips the network; the URL is requested only when the file is
                // absent or stale.
                if (HasLocallyCachedCopy(uri))
                    return store.Read(filename);

                // Go out and fetch it 
                using (HttpResponseMessage response = await http.GetAsync(uri))
                {
                    var rawImage = await response.Content.ReadAsByteArrayAsync();

                    // The body is stored before it is returned, so a repeat request within the
                    // duration is served from disk; this overwrites any stale file of the same
                    // name.
                    store.Write(filename, rawImage);

                    return rawImage;
                }
            }

            static string CacheKey(Uri uri)
            {
                // Yields 64 uppercase hex characters with BitConverter's dashes removed, so the
                // name is a usable file name whatever the URL contains.
                using (var sha = SHA256.Create())
                    return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(uri.AbsoluteUri))).Replace("-", "");
            }
        }

        public class FileCache
        {
            public string Group { get; protected set; }
            /// <summary>
            /// Guards deletes, listings, writes and reads; Exists and LastWrite check the disk
            /// without taking it.
            /// </summary>
            public object _syncLock = new object();

            public FileCache(TimeSpan duration, string cacheGroup = "Images")
            {
                Group = cacheGroup;

                RemoveExpired(duration);
            }

            public void Remove(string fname)
            {
                if (!Exists(fname)) return;

                string path = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Group), fname);

                lock (_syncLock)
                {
                    File.Delete(path);
                }
            }

            public void Clear()
            {
                string cacheDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Group);

                lock (_syncLock)
                {
                    // Deletes the folder and everything in it; if the folder does not exist,
                    // Directory.Delete throws DirectoryNotFoundException.
                    Directory.Delete(cacheDir, true);
                }
            }

            public void RemoveExpired(TimeSpan cacheTime)
            {
                string cacheDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Group);
                if (!Directory.Exists(cacheDir)) return;

                string[] files;
                lock (_syncLock)
                {
                    // Only the listing is under the lock; each file is then checked and removed
                    // one at a time, and Remove takes the lock again.
                    files = Directory.GetFiles(cacheDir);
                }

                foreach (var f in files)
                {
                    var info = new FileInfo(f);

                    if (info.LastWriteTimeUtc + cacheTime < DateTime.UtcNow)
                        Remove(f);
                }
            }

            public bool Exists(string fname)
            {
                string cacheDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Group);

                if (!Directory.Exists(cacheDir)) return false;

                string path = Path.Combine(cacheDir, fname);

                if (!File.Exists(path)) return false;

                return true;
            }

            public DateTime? LastWrite(string fname)
            {
                string cacheDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Group);

                if (!Directory.Exists(cacheDir)) 
                    return null;

                string path = Path.Combine(cacheDir, fname);

                if (!File.Exists(path)) 
                    return null;

                // A null result, from a missing folder or file, makes HasLocallyCachedCopy report
                // no cached copy.
                return File.GetLastWriteTimeUtc(path);
            }

            public void Write(string fname, byte[] data)
            {
                lock (_syncLock)
                {
                    string cacheDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Group);

                    // The folder is created on the first write, since the constructor and reads
                    // never create it.
                    if (!Directory.Exists(cacheDir))
                        Directory.CreateDirectory(cacheDir);

                    string path = Path.Combine(cacheDir, fname);

                    File.WriteAllBytes(path, data);
                }
            }

            public byte[] Read(string fname)
			{
                lock (_syncLock)
				{
                    string cacheDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Group);

                    if (!Directory.Exists(cacheDir))
                        return null;

                    string path = Path.Combine(cacheDir, fname);

                    // Returns null rather than throwing when the folder or file is missing, for
                    // example when a file was pruned after the freshness check.
                    if (!File.Exists(path))
                        return null;

                    return File.ReadAllBytes(path);
				}
			}
        }
    }
}
