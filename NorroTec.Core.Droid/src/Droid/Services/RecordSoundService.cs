/*
 * Records microphone audio as AAC in an MPEG-4 container to a timestamped .m4a file under
 * Downloads/AppName/Media. Calls must run Initialize, then Start, then Stop; Start before
 * Initialize finds no recorder.
 */
using System;
using System.IO;
using Android.App;

using Android.Media;

using Xamarin.Forms;
using NorroTec.Core.Droid;
using NorroTec.Core.Interfaces;
using NorroTec.Core.Droid.Services;
using NorroTec.Core.Resource;

[assembly: Dependency(typeof(NorroTec.Core.Droid.Services.RecordSoundService))]
namespace NorroTec.Core.Droid.Services
{
	public class RecordSoundService : IRecordSound
	{
        private MediaRecorder recorder;

        public string FilePath { get; set; }

        public void Initialize()
        {
            string path = GetPath();

            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            // Names have one-second resolution, so two Initialize calls within the same second
            // target the same file.
            this.FilePath = Path.Combine(path, $"{DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss")}.m4a");

            // Set up MediaRecorder
            recorder = new MediaRecorder();
            // MediaRecorder requires the source, format, encoder and output file to be set in this
            // order before Prepare.
            recorder.SetAudioSource(AudioSource.Mic);
            recorder.SetOutputFormat(OutputFormat.Mpeg4);
            recorder.SetAudioEncoder(AudioEncoder.Aac);
            recorder.SetOutputFile(this.FilePath);
        }

        public void Start()
        {
            recorder.Prepare();
            // Start Recording
            recorder.Start();
        }

        public void Stop()
        {
            recorder.Stop();
            // Reset clears the configuration, so another recording needs Initialize again, which
            // also picks a new file name.
            recorder.Reset();
        }

        public string GetPath()
        {
            var path = (Android.OS.Environment.ExternalStorageDirectory == null ? Android.OS.Environment.DataDirectory : Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads)).AbsolutePath;
            return Path.Combine(path, AppResource.AppName, "Media");
        }
    }
}
