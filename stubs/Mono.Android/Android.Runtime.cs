// Stand-in for Mono.Android's Android.Runtime (IJavaObject, JavaCast, GeneratedEnumAttribute), plus the app-data folder that the stand-in uses for Android's storage.
using System;
using System.IO;

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class Extensions
    {
        // Java objects here are plain .NET objects, so the cast is a .NET cast.
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
        {
            if (instance == null)
                return null;
            return instance as TResult ?? throw new InvalidCastException($"Unable to convert instance of type '{instance.GetType().FullName}' to type '{typeof(TResult).FullName}'.");
        }
    }

    // NORROTEC_APPDATA if set, else <LocalApplicationData>/NorroTec; read on every call so that a test may switch it.
    internal static class AppData
    {
        internal static string Folder
        {
            get
            {
                var folder = System.Environment.GetEnvironmentVariable("NORROTEC_APPDATA");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "NorroTec");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        internal static string Sub(params string[] parts)
        {
            var path = Folder;
            foreach (var part in parts)
                path = Path.Combine(path, part);
            return path;
        }
    }
}
