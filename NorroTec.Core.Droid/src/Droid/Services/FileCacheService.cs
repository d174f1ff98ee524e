/*
 * Caches byte files by name in a per-group folder under the public Downloads directory, or under
 * the data directory when no external storage is reported. Initialize sets the group and evicts
 * files older than the given age. It must run first, since every path is built from Group. Write,
 * Read, Remove and the directory listing take _syncLock, while Exists and LastWrite do not.
 */
using Android.OS;
using System;
using System.IO;
using NorroTec.Core.Droid.Services;
using NorroTec.Core.Interfaces;
using NorroTec.Core.Resource;

[assembly: Xamarin.Forms.Dependency(typeof(FileCacheService))]
namespace NorroTec.Core.Droid.Services
{
    public class FileCacheService : IFileCache
    {
        public object _syncLock = new object();
        /// <summary>
        /// Null until Initialize, and Path.Combine throws ArgumentNullException on a null part, so
        /// every path-based call fails before then.
        /// </summary>
        public string Group { get; protected set; }

        public void Initialize(TimeSpan duration, string cacheGroup = "Images")
        {
            Group = cacheGroup;
            RemoveExpired(duration);
        }

        public string GetPath()
        {
            var path = (Android.OS.Environment.ExternalStorageDirectory == null ? Android.OS.Environment.DataDirectory : Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads)).AbsolutePath;
            // For group Images this yields Downloads/AppName/Files/Images under the chosen root.
            return Path.Combine(path, AppResource.AppName, "Files", Group);
        }

        public void Remove(string fname)
        {
            if (Exists(fname))
            {
                // Path.Combine returns a rooted second argument unchanged, so the full paths
                // passed by RemoveExpired work as well as bare names.
                var path = Path.Combine(GetPath(), fname);

                lock (_syncLock)
                {
                    File.Delete(path);
                }
            }
        }

        public void Clear()
        {
            lock (_syncLock)
            {
                var path = (Android.OS.Environment.ExternalStorageDirectory == null ? Android.OS.Environment.DataDirectory : Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads)).AbsolutePath;
                // Clears the parent Files folder, which removes every group, not only the current
                // one.
                var directory = Path.Combine(path, AppResource.AppName, "Files");

                try
                {
                    if (Directory.Exists(directory))
                    {
                        Directory.Delete(directory, true);
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

        }

        public void RemoveExpired(TimeSpan cacheTime)
        {
            if (!Directory.Exists(GetPath()))
                return;

            string[] files;
            lock (_syncLock)
            {
                // The listing is taken under the lock, then each file is checked outside it;
                // Remove takes the lock again for each file.
                files = Directory.GetFiles(GetPath());
            }

            foreach (var file in files)
            {
                var info = new FileInfo(file);
                // With a 7-day cacheTime, a file last written 8 days ago is removed. One exactly 7
                // days old stays, because the test is strict.
                if (info.LastWriteTimeUtc + cacheTime < DateTime.UtcNow)
                {
                    Remove(file);
                }
            }
        }

        public bool Exists(string fname)
        {
            if (!Directory.Exists(GetPath()))
                return false;

            var path = Path.Combine(GetPath(), fname);

            if (!File.Exists(path))
                return false;

            return true;
        }

        public DateTime? LastWrite(string fname)
        {
            if (!Directory.Exists(GetPath()))
                return null;

            var path = Path.Combine(GetPath(), fname);

            if (!File.Exists(path))
                return null;

            return File.GetLastWriteTimeUtc(path);
        }

        public void Write(string fname, byte[] data)
        {
            lock (_syncLock)
            {
                if (!Directory.Exists(GetPath()))
                    Directory.CreateDirectory(GetPath());

                var path = Path.Combine(GetPath(), fname);

                // An existing file with the same name is overwritten.
                File.WriteAllBytes(path, data);
            }
        }

        public byte[] Read(string fname)
        {
            lock (_syncLock)
            {
                if (!Directory.Exists(GetPath()))
                {
                    return null;
                }

                var path = Path.Combine(GetPath(), fname);

                if (!File.Exists(path))
                {
                    return null;
                }

                return File.ReadAllBytes(path);
            }
        }
    }
}
