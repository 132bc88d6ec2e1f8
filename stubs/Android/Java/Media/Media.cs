// Stands in for Android.Media: MediaRecorder (the microphone writes an AMR file at Stop), MediaPlayer (reads the duration, plays on the main looper's clock), Ringtone/RingtoneManager, AudioManager volumes, AudioAttributes; and the support library's Android.Support.Media.ExifInterface (the orientation of a JPEG).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Android.Runtime;

namespace Android.Media
{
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
        AmrNb = 3,
    }

    public enum AudioEncoder
    {
        Default = 0,
        AmrNb = 1,
        AmrWb = 2,
        Aac = 3,
    }

    public enum Stream
    {
        VoiceCall = 0,
        System = 1,
        Ring = 2,
        Music = 3,
        Alarm = 4,
        Notification = 5,
    }

    [Flags]
    public enum VolumeNotificationFlags
    {
        ShowUi = 1,
        AllowRingerModes = 2,
        PlaySound = 4,
    }

    public enum AudioUsageKind
    {
        Unknown = 0,
        Media = 1,
        VoiceCommunication = 2,
        Alarm = 4,
        Notification = 5,
        NotificationRingtone = 6,
    }

    /// <summary>The stand-in's AMR-NB (12.2 kbit/s) files: "#!AMR\n" and 32-byte frames of 20 ms each.</summary>
    static class Amr
    {
        internal static readonly byte[] Header = { (byte)'#', (byte)'!', (byte)'A', (byte)'M', (byte)'R', (byte)'\n' };
        internal const int FrameBytes = 32;
        internal const int FrameMs = 20;

        internal static void Write(string path, long durationMs)
        {
            long frames = Math.Max(1, durationMs / FrameMs);
            using (var f = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                f.Write(Header, 0, Header.Length);
                var frame = new byte[FrameBytes];
                frame[0] = 0x3C;
                for (long i = 0; i < frames; i++)
                {
                    f.Write(frame, 0, frame.Length);
                }
            }
        }

        /// <summary>The duration of an AMR or WAV file in ms, -1 if it is neither.</summary>
        internal static int Duration(string path)
        {
            byte[] head = new byte[44];
            long length;
            using (var f = File.OpenRead(path))
            {
                length = f.Length;
                f.Read(head, 0, head.Length);
            }
            bool amr = true;
            for (int i = 0; i < Header.Length; i++)
            {
                amr &= head[i] == Header[i];
            }
            if (amr)
            {
                return (int)((length - Header.Length) / FrameBytes * FrameMs);
            }
            if (length >= 44 && head[0] == 'R' && head[1] == 'I' && head[2] == 'F' && head[3] == 'F' && head[8] == 'W' && head[9] == 'A' && head[10] == 'V' && head[11] == 'E')
            {
                int byteRate = BitConverter.ToInt32(head, 28);
                return byteRate <= 0 ? 0 : (int)((length - 44) * 1000 / byteRate);
            }
            return -1;
        }
    }

    /// <summary>Records from the stand-in microphone: at Stop the output file holds silence as long as the recording lasted (at least one second).</summary>
    public partial class MediaRecorder : Java.Lang.Object
    {
        string state = "initial";
        string outputFile;
        readonly Stopwatch clock = new Stopwatch();

        public MediaRecorder()
        {
        }

        public MediaRecorder(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public AudioSource Source { get; private set; }

        public OutputFormat Format { get; private set; }

        public AudioEncoder Encoder { get; private set; }

        public string OutputFile
        {
            get { return outputFile; }
        }

        /// <summary>"initial", "prepared", "recording", "stopped" or "released".</summary>
        public string State
        {
            get { return state; }
        }

        void Require(params string[] states)
        {
            if (Array.IndexOf(states, state) < 0)
            {
                throw new Java.Lang.IllegalStateException("MediaRecorder is " + state);
            }
        }

        public void SetAudioSource(AudioSource audioSource)
        {
            Require("initial");
            Source = audioSource;
        }

        public void SetOutputFormat(OutputFormat outputFormat)
        {
            Require("initial");
            Format = outputFormat;
        }

        /// <summary>
        /// While the recorder is in its initial state, this stub accepts the setters in any order.
        /// Android instead throws IllegalStateException when the encoder is set before the output
        /// format.
        /// </summary>
        public void SetAudioEncoder(AudioEncoder audioEncoder)
        {
            Require("initial");
            Encoder = audioEncoder;
        }

        public void SetOutputFile(string path)
        {
            Require("initial");
            outputFile = path;
        }

        public void Prepare()
        {
            Require("initial");
            if (outputFile == null)
            {
                throw new Java.Lang.IllegalStateException("No output file specified");
            }
            string dir = Path.GetDirectoryName(Path.GetFullPath(outputFile));
            if (!Directory.Exists(dir))
            {
                throw new Java.IO.IOException(outputFile + ": open failed: ENOENT (No such file or directory)");
            }
            using (new FileStream(outputFile, FileMode.Create, FileAccess.Write))
            {
            }
            state = "prepared";
        }

        public void Start()
        {
            Require("prepared");
            clock.Restart();
            state = "recording";
        }

        public void Stop()
        {
            Require("recording");
            clock.Stop();
            // Android writes the recorded microphone audio here. This stub ignores Format and
            // Encoder and writes silent 32-byte AMR frames covering the elapsed time, with a
            // minimum of 1000 ms. For example, a 300 ms recording gives 50 frames, so the file is
            // 6 + 50 × 32 = 1606 bytes.
            Amr.Write(outputFile, Math.Max(1000, clock.ElapsedMilliseconds));
            state = "stopped";
        }

        public void Reset()
        {
            if (state == "released")
            {
                throw new Java.Lang.IllegalStateException("MediaRecorder is released");
            }
            clock.Reset();
            outputFile = null;
            state = "initial";
        }

        public void Release()
        {
            state = "released";
        }
    }

    /// <summary>Plays audio files (the stand-in's AMR and WAV): knows their duration, keeps the position on the clock and completes on the main looper.</summary>
    public partial class MediaPlayer : Java.Lang.Object
    {
        public partial interface IOnCompletionListener : IJavaObject
        {
            void OnCompletion(MediaPlayer mp);
        }

        string dataSource;
        int duration = -1;
        int startPosition;
        readonly Stopwatch clock = new Stopwatch();
        bool playing;
        bool prepared;
        int playGeneration;
        IOnCompletionListener listener;

        public MediaPlayer()
        {
        }

        public MediaPlayer(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public event EventHandler Completion;

        public string DataSource
        {
            get { return dataSource; }
        }

        public void SetDataSource(string path)
        {
            if (dataSource != null)
            {
                throw new Java.Lang.IllegalStateException("MediaPlayer already has a data source");
            }
            if (path == null || !File.Exists(path))
            {
                throw new Java.IO.IOException("setDataSource failed.: " + path);
            }
            dataSource = path;
        }

        public void Prepare()
        {
            if (dataSource == null)
            {
                throw new Java.Lang.IllegalStateException("MediaPlayer has no data source");
            }
            // Only this stub's AMR files and WAV files are recognised, read from their header and
            // size, and any other file fails here with IOException. Android decodes many more
            // formats.
            int d = Amr.Duration(dataSource);
            if (d < 0)
            {
                throw new Java.IO.IOException("Prepare failed.: status=0x1");
            }
            duration = d;
            prepared = true;
        }

        public int Duration
        {
            get { return prepared ? duration : -1; }
        }

        public bool IsPlaying
        {
            get { return playing && Position < duration; }
        }

        int Position
        {
            get { return (int)Math.Min(duration, startPosition + (playing ? clock.ElapsedMilliseconds : 0)); }
        }

        public int CurrentPosition
        {
            get { return prepared ? Position : 0; }
        }

        public void SetOnCompletionListener(IOnCompletionListener listener)
        {
            this.listener = listener;
        }

        public void Start()
        {
            if (!prepared)
            {
                throw new Java.Lang.IllegalStateException("MediaPlayer is not prepared");
            }
            if (startPosition >= duration)
            {
                startPosition = 0;
            }
            playing = true;
            clock.Restart();
            int generation = ++playGeneration;
            AndroidStandIn.Host.PostDelayed(() => Complete(generation), duration - startPosition);
        }

        void Complete(int generation)
        {
            if (generation != playGeneration || !playing)
            {
                return;
            }
            playing = false;
            startPosition = duration;
            if (listener != null)
            {
                listener.OnCompletion(this);
            }
            Completion?.Invoke(this, EventArgs.Empty);
        }

        public void Pause()
        {
            if (playing)
            {
                startPosition = Position;
                playing = false;
                playGeneration++;
            }
        }

        public void SeekTo(int msec)
        {
            if (!prepared)
            {
                throw new Java.Lang.IllegalStateException("MediaPlayer is not prepared");
            }
            bool wasPlaying = playing;
            Pause();
            startPosition = Math.Max(0, Math.Min(duration, msec));
            if (wasPlaying)
            {
                Start();
            }
        }

        public void Stop()
        {
            Pause();
            startPosition = 0;
            prepared = false;
        }

        public void Reset()
        {
            Stop();
            dataSource = null;
            duration = -1;
        }

        public void Release()
        {
            Reset();
            listener = null;
        }
    }

    public partial class AudioAttributes : Java.Lang.Object
    {
        AudioAttributes(AudioUsageKind usage)
        {
            Usage = usage;
        }

        public AudioUsageKind Usage { get; }

        public partial class Builder : Java.Lang.Object
        {
            AudioUsageKind usage;

            public Builder SetUsage(AudioUsageKind usage)
            {
                this.usage = usage;
                return this;
            }

            public AudioAttributes Build()
            {
                return new AudioAttributes(usage);
            }
        }
    }

    /// <summary>The device's volumes per stream (0..max), kept while the process lives.</summary>
    public partial class AudioManager : Java.Lang.Object
    {
        static readonly Dictionary<Stream, int> volumes = new Dictionary<Stream, int>();
        /// <summary>
        /// These maxima are fixed here, whereas Android reports them per device. A stream that has
        /// never been set starts at half its maximum, rounded up; for example, Music gives (15 + 1)
        /// / 2 = 8.
        /// </summary>
        static readonly Dictionary<Stream, int> maxima = new Dictionary<Stream, int>
        {
            { Stream.VoiceCall, 5 }, { Stream.System, 7 }, { Stream.Ring, 7 }, { Stream.Music, 15 }, { Stream.Alarm, 7 }, { Stream.Notification, 7 },
        };

        public AudioManager()
        {
        }

        public AudioManager(Android.Content.Context context)
        {
        }

        public int GetStreamMaxVolume(Stream streamType)
        {
            return maxima.TryGetValue(streamType, out int max) ? max : 7;
        }

        public int GetStreamVolume(Stream streamType)
        {
            lock (volumes)
            {
                return volumes.TryGetValue(streamType, out int v) ? v : (GetStreamMaxVolume(streamType) + 1) / 2;
            }
        }

        /// <summary>
        /// The flags are ignored, so no volume panel appears and no sound plays. Android acts on
        /// ShowUi and PlaySound.
        /// </summary>
        public void SetStreamVolume(Stream streamType, int index, VolumeNotificationFlags flags)
        {
            lock (volumes)
            {
                volumes[streamType] = Math.Max(0, Math.Min(GetStreamMaxVolume(streamType), index));
            }
        }
    }

    public enum RingtoneType
    {
        Ringtone = 1,
        Notification = 2,
        Alarm = 4,
        All = 7,
    }

    /// <summary>A sound played through the stand-in speaker: it only records that it plays.</summary>
    public partial class Ringtone : Java.Lang.Object
    {
        internal Ringtone(Android.Net.Uri uri)
        {
            Uri = uri;
        }

        public Android.Net.Uri Uri { get; }

        public AudioAttributes AudioAttributes { get; set; }

        public bool IsPlaying { get; private set; }

        /// <summary>Every ringtone played in this process, in order (the device prints them).</summary>
        public static List<string> Played { get; } = new List<string>();

        /// <summary>
        /// Nothing is heard: Play only marks the ringtone as playing and appends its URI to Played.
        /// </summary>
        public void Play()
        {
            IsPlaying = true;
            lock (Played)
            {
                Played.Add(Uri == null ? "(none)" : Uri.ToString());
            }
        }

        public void Stop()
        {
            IsPlaying = false;
        }

        /// <summary>
        /// This returns the URI's last segment, such as "ringtone" for the default URI, rather than
        /// the sound's title that Android looks up.
        /// </summary>
        public string GetTitle(Android.Content.Context context)
        {
            return Uri == null ? "Geen" : Uri.LastPathSegment;
        }
    }

    public partial class RingtoneManager : Java.Lang.Object
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type)
        {
            switch (type)
            {
                case RingtoneType.Notification:
                    return Android.Net.Uri.Parse("content://settings/system/notification_sound");
                case RingtoneType.Alarm:
                    return Android.Net.Uri.Parse("content://settings/system/alarm_alert");
                // Any other type, including All, gives the ringtone URI here. Android returns null
                // for a type it does not handle.
                default:
                    return Android.Net.Uri.Parse("content://settings/system/ringtone");
            }
        }

        public static Ringtone GetRingtone(Android.Content.Context context, Android.Net.Uri ringtoneUri)
        {
            return ringtoneUri == null ? null : new Ringtone(ringtoneUri);
        }
    }
}

namespace Android.Support.Media
{
    /// <summary>Reads the orientation tag of a JPEG's EXIF data.</summary>
    public partial class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";
        public const int OrientationUndefined = 0;
        public const int OrientationNormal = 1;
        public const int OrientationRotate180 = 3;
        public const int OrientationRotate90 = 6;
        public const int OrientationRotate270 = 8;

        readonly Dictionary<string, int> tags = new Dictionary<string, int>();

        public ExifInterface(string filename)
        {
            if (filename == null)
            {
                throw new Java.Lang.RuntimeException("java.lang.NullPointerException: filename cannot be null");
            }
            if (!File.Exists(filename))
            {
                throw new Java.IO.FileNotFoundException(filename + " (No such file or directory)");
            }
            int orientation = ReadOrientation(File.ReadAllBytes(filename));
            if (orientation > 0)
            {
                tags[TagOrientation] = orientation;
            }
        }

        /// <summary>
        /// Only the orientation tag is ever stored, so every other tag gives defaultValue.
        /// Android's ExifInterface reads many tags.
        /// </summary>
        public int GetAttributeInt(string tag, int defaultValue)
        {
            return tags.TryGetValue(tag, out int v) ? v : defaultValue;
        }

        /// <summary>
        /// Only a JPEG's first Exif APP1 segment is searched, and only its first IFD, for tag
        /// 0x0112. Any other file gives no orientation.
        /// </summary>
        static int ReadOrientation(byte[] b)
        {
            if (b.Length < 4 || b[0] != 0xFF || b[1] != 0xD8)
            {
                return 0;
            }
            int i = 2;
            while (i + 4 < b.Length && b[i] == 0xFF)
            {
                int marker = b[i + 1];
                int length = (b[i + 2] << 8) | b[i + 3];
                if (marker == 0xE1 && i + 10 < b.Length && b[i + 4] == 'E' && b[i + 5] == 'x' && b[i + 6] == 'i' && b[i + 7] == 'f')
                {
                    int tiff = i + 10;
                    bool little = b[tiff] == 'I';
                    Func<int, int> u16 = p => little ? b[p] | (b[p + 1] << 8) : (b[p] << 8) | b[p + 1];
                    Func<int, int> u32 = p => little ? b[p] | (b[p + 1] << 8) | (b[p + 2] << 16) | (b[p + 3] << 24) : (b[p] << 24) | (b[p + 1] << 16) | (b[p + 2] << 8) | b[p + 3];
                    int ifd = tiff + u32(tiff + 4);
                    if (ifd + 2 > b.Length)
                    {
                        return 0;
                    }
                    int count = u16(ifd);
                    for (int e = 0; e < count; e++)
                    {
                        int entry = ifd + 2 + e * 12;
                        if (entry + 12 > b.Length)
                        {
                            break;
                        }
                        if (u16(entry) == 0x0112)
                        {
                            return u16(entry + 8);
                        }
                    }
                    return 0;
                }
                if (marker == 0xDA)
                {
                    break;
                }
                i += 2 + length;
            }
            return 0;
        }
    }
}
