// Stand-in for Xamarin.Essentials.Launcher, OpenFileRequest, ReadOnlyFile: opening a file is a line on stdout.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class ReadOnlyFile : FileBase
    {
        public ReadOnlyFile(string fullPath) : base(fullPath) { }
    }

    public class OpenFileRequest
    {
        public ReadOnlyFile File { get; set; }
    }

    public static class Launcher
    {
        public static Task OpenAsync(OpenFileRequest request)
        {
            Console.WriteLine($"[open] {request.File?.FullPath}");
            return Task.CompletedTask;
        }
    }
}
