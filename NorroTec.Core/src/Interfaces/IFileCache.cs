/*
 * Declares a cache of byte arrays addressed by file name, set up by Initialize with a duration and
 * a group that defaults to "Images".
 */
using System;

namespace NorroTec.Core.Interfaces
{
    public interface IFileCache
    {
        void Initialize(TimeSpan duration, string cacheGroup = "Images");

        string GetPath();

        void Remove(string fname);

        void Clear();

        void RemoveExpired(TimeSpan cacheTime);

        bool Exists(string fname);

        DateTime? LastWrite(string fname);

        void Write(string fname, byte[] data);

        byte[] Read(string fname);
    }
}
