// Stand-in for Mono.Android's Android.Media (RingtoneManager, MediaRecorder): the recorder has no microphone; it writes an
// empty file at the output path when recording starts.
using System.IO;

namespace Android.Media
{
    public enum RingtoneType
    {
        Ringtone = 1,
        Notification = 2,
        Alarm = 4,
    }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) => Android.Net.Uri.Parse(type switch
        {
            RingtoneType.Notification => "content://settings/system/notification_sound",
            RingtoneType.Alarm => "content://settings/system/alarm_alert",
            _ => "content://settings/system/ringtone",
        });
    }

    public enum AudioSource
    {
        Default = 0,
        Mic = 1,
    }

    public enum OutputFormat
    {
        Default = 0,
        ThreeGpp = 1,
        Mpeg4 = 2,
    }

    public enum AudioEncoder
    {
        Default = 0,
        AmrNb = 1,
        Aac = 3,
    }

    public class MediaRecorder : Java.Lang.Object
    {
        enum State { Initial, Configured, Prepared, Recording }

        State state;

        public AudioSource AudioSource { get; private set; }
        public OutputFormat OutputFormat { get; private set; }
        public AudioEncoder AudioEncoder { get; private set; }
        public string OutputFile { get; private set; }

        public void SetAudioSource(AudioSource audioSource)
        {
            AudioSource = audioSource;
            state = State.Configured;
        }

        public void SetOutputFormat(OutputFormat outputFormat) => OutputFormat = outputFormat;

        public void SetAudioEncoder(AudioEncoder audioEncoder) => AudioEncoder = audioEncoder;

        public void SetOutputFile(string path) => OutputFile = path;

        public void Prepare()
        {
            if (state != State.Configured || OutputFile == null)
                throw new Java.Lang.IllegalStateException("prepare called in an invalid state");
            state = State.Prepared;
        }

        public void Start()
        {
            if (state != State.Prepared)
                throw new Java.Lang.IllegalStateException("start called in an invalid state");
            File.WriteAllBytes(OutputFile, new byte[0]);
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
            OutputFile = null;
        }

        public void Release() => Reset();
    }
}
