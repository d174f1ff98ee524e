/*
 * Opens the file at the given path in an app the system offers, through the Xamarin.Essentials
 * Launcher; because the method is async void, callers cannot await it.
 */
using System;
using NorroTec.Core.Droid.Services;
using NorroTec.Core.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;

[assembly: Dependency(typeof(FileOpenService))]
namespace NorroTec.Core.Droid.Services
{
    public class FileOpenService : IFileOpen
    {
        public async void OpenFile(string filePath)
        {
            var request = new OpenFileRequest { File = new ReadOnlyFile(filePath) };
            await Launcher.OpenAsync(request);
        }
    }
}
