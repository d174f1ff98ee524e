// Stand-in for Mono.Android's Android.Media (RingtoneManager, MediaRecorder): the recorder has no microphone; it writes an
// empty file at the output path when recording starts.
using System.IO;

namespace Android.Media
{
    public enum RingtoneType
    {
        Notification = 2,
    }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) => Android.Net.Uri.Parse(type switch
        {
            RingtoneType.Notification => "content://settings/system/notification_sound",
            _ => "content://settings/system/ringtone",
        });
    }

    public enum AudioSource
    {
        Mic = 1,
    }

    public enum OutputFormat
    {
        Mpeg4 = 2,
    }

    public enum AudioEncoder
    {
        Aac = 3,
    }

    public class MediaRecorder : Java.Lang.Object
    {
        enum State { Initial, Configured, Prepared, Recording }

        State state;

        string outputFile;

        public void SetAudioSource(AudioSource audioSource) => state = State.Configured;

        /// <summary>
        /// The format and encoder are ignored, and Prepare does not ask for them in this stub; only
        /// SetAudioSource and SetOutputFile are needed.
        /// </summary>
        public void SetOutputFormat(OutputFormat outputFormat) { }

        public void SetAudioEncoder(AudioEncoder audioEncoder) { }

        public void SetOutputFile(string path) => outputFile = path;

        public void Prepare()
        {
            if (state != State.Configured || outputFile == null)
                throw new Java.Lang.IllegalStateException("prepare called in an invalid state");
            state = State.Prepared;
        }

        public void Start()
        {
            if (state != State.Prepared)
                throw new Java.Lang.IllegalStateException("start called in an invalid state");
            // Leaves an empty file where Android would record microphone audio.
            File.WriteAllBytes(outputFile, new byte[0]);
            state = State.Recording;
        }

        public void Stop()
        {
            if (state != State.Recording)
                throw new Java.Lang.IllegalStateException("stop called in an invalid state");
            state = State.Initial;
        }

        public void Reset()
        {
            state = State.Initial;
            outputFile = null;
        }
    }
}
