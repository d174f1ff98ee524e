/*
 * Contract for a byte-array cache keyed by file name. Initialize takes a duration and a cacheGroup
 * that defaults to "Images", and LastWrite may return null.
 */
using System;

namespace NorroTec.Core.Interfaces
{
    public interface IFileCache
    {
        void Initialize(TimeSpan duration, string cacheGroup = "Images");
        String GetPath();
        void Remove(string fname);
        void Clear();
        void RemoveExpired(TimeSpan cacheTime);
        bool Exists(string fname);
        DateTime? LastWrite(string fname);
        void Write(string fname, byte[] data);
        byte[] Read(string fname);
    }
}
