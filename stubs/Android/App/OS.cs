// Stands in for Android.OS: Bundle, Parcel, Looper, Handler, Build, CountDownTimer, Environment, PowerManager, Vibrator and friends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Runtime;
using AndroidStandIn;

namespace Android.OS
{
    public partial interface IParcelable : IJavaObject
    {
        int DescribeContents();

        void WriteToParcel(Parcel dest, [GeneratedEnum] ParcelableWriteFlags flags);
    }

    public partial interface IParcelableCreator : IJavaObject
    {
        Java.Lang.Object CreateFromParcel(Parcel source);

        Java.Lang.Object[] NewArray(int size);
    }

    [Flags]
    public enum ParcelableWriteFlags
    {
        None = 0,
        ReturnValue = 1,
    }

    /// <summary>A sequence of written values read back in the same order.</summary>
    public sealed partial class Parcel : Java.Lang.Object
    {
        readonly List<object> values = new List<object>();
        int position;

        public static Parcel Obtain()
        {
            return new Parcel();
        }

        /// <summary>
        /// Positions and DataSize count written values in this stub, not bytes as in Android, so
        /// SetDataPosition takes an index into the list of values.
        /// </summary>
        public int DataPosition() => position;

        public void SetDataPosition(int pos) => position = pos;

        public int DataSize() => values.Count;

        public void Recycle()
        {
            values.Clear();
            position = 0;
        }

        internal void WriteValue(object value) => values.Add(value);

        internal object ReadValue() => position < values.Count ? values[position++] : null;

        public void WriteFloat(float val) => values.Add(val);
        /// <summary>
        /// Reading a slot written with another type gives zero or null in this stub, whereas
        /// Android's untyped Parcel reinterprets the raw bytes.
        /// </summary>
        public float ReadFloat() => ReadValue() is float f ? f : 0f;
        public void WriteInt(int val) => values.Add(val);
        public int ReadInt() => ReadValue() is int i ? i : 0;
        public void WriteLong(long val) => values.Add(val);
        public long ReadLong() => ReadValue() is long l ? l : 0L;
        public void WriteDouble(double val) => values.Add(val);
        public double ReadDouble() => ReadValue() is double d ? d : 0d;
        public void WriteString(string val) => values.Add(val);
        public string ReadString() => ReadValue() as string;
        public void WriteByte(sbyte val) => values.Add(val);
        public sbyte ReadByte() => ReadValue() is sbyte b ? b : (sbyte)0;
        public void WriteBundle(Bundle val) => values.Add(val == null ? null : new Bundle(val));
        public Bundle ReadBundle() => ReadValue() as Bundle;
        public void WriteParcelable(IParcelable p, [GeneratedEnum] ParcelableWriteFlags flags) => values.Add(p);
    }

    /// <summary>A typed key→value map (saved state, fragment arguments, intent extras).</summary>
    public sealed partial class Bundle : Java.Lang.Object, IParcelable
    {
        readonly Dictionary<string, object> map = new Dictionary<string, object>();

        public static readonly Bundle Empty = new Bundle();

        public Bundle()
        {
        }

        public Bundle(int capacity)
        {
        }

        public Bundle(Bundle b)
        {
            if (b != null)
            {
                foreach (var pair in b.map)
                {
                    map[pair.Key] = pair.Value;
                }
            }
        }

        public Bundle(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public bool IsEmpty => map.Count == 0;

        public int Size() => map.Count;

        public ICollection<string> KeySet() => map.Keys.ToList();

        public bool ContainsKey(string key) => key != null && map.ContainsKey(key);

        public void Remove(string key)
        {
            if (key != null)
            {
                map.Remove(key);
            }
        }

        public void Clear() => map.Clear();

        public void PutAll(Bundle bundle)
        {
            if (bundle == null)
            {
                return;
            }
            foreach (var pair in bundle.map)
            {
                map[pair.Key] = pair.Value;
            }
        }

        internal void Put(string key, object value)
        {
            map[key] = value;
        }

        /// <summary>The raw value of a key (null when absent).</summary>
        public object RawValue(string key)
        {
            object value;
            return key != null && map.TryGetValue(key, out value) ? value : null;
        }

        T Read<T>(string key, T defaultValue)
        {
            object value;
            if (key != null && map.TryGetValue(key, out value) && value is T typed)
            {
                return typed;
            }
            return defaultValue;
        }

        public Java.Lang.Object Get(string key)
        {
            object value = RawValue(key);
            switch (value)
            {
                case null: return null;
                case Java.Lang.Object o: return o;
                case string s: return s;
                case int i: return i;
                case long l: return l;
                case bool b: return b;
                case float f: return f;
                case double d: return d;
                // Stored values of other types, such as arrays, shorts or chars, come back as a
                // fresh empty object in this stub, unlike Android, which returns the stored value.
                default: return new Java.Lang.Object();
            }
        }

        public void PutBoolean(string key, bool value) => Put(key, value);
        public void PutInt(string key, int value) => Put(key, value);
        public void PutLong(string key, long value) => Put(key, value);
        public void PutFloat(string key, float value) => Put(key, value);
        public void PutDouble(string key, double value) => Put(key, value);
        public void PutShort(string key, short value) => Put(key, value);
        public void PutByte(string key, sbyte value) => Put(key, value);
        public void PutChar(string key, char value) => Put(key, value);
        public void PutString(string key, string value) => Put(key, value);
        public void PutCharSequence(string key, Java.Lang.ICharSequence value) => Put(key, value?.ToString());
        public void PutStringArray(string key, string[] value) => Put(key, value?.ToArray());
        public void PutIntArray(string key, int[] value) => Put(key, value?.ToArray());
        public void PutLongArray(string key, long[] value) => Put(key, value?.ToArray());
        public void PutFloatArray(string key, float[] value) => Put(key, value?.ToArray());
        public void PutDoubleArray(string key, double[] value) => Put(key, value?.ToArray());
        public void PutBooleanArray(string key, bool[] value) => Put(key, value?.ToArray());
        public void PutStringArrayList(string key, IList<string> value) => Put(key, value == null ? null : new List<string>(value));
        public void PutBundle(string key, Bundle value) => Put(key, value);
        public void PutParcelable(string key, IParcelable value) => Put(key, value);
        public void PutParcelableArray(string key, IParcelable[] value) => Put(key, value);

        public bool GetBoolean(string key) => Read(key, false);
        public bool GetBoolean(string key, bool defaultValue) => Read(key, defaultValue);
        public int GetInt(string key) => Read(key, 0);
        public int GetInt(string key, int defaultValue) => Read(key, defaultValue);
        public long GetLong(string key) => Read(key, 0L);
        public long GetLong(string key, long defaultValue) => Read(key, defaultValue);
        public float GetFloat(string key) => Read(key, 0f);
        public float GetFloat(string key, float defaultValue) => Read(key, defaultValue);
        public double GetDouble(string key) => Read(key, 0d);
        public double GetDouble(string key, double defaultValue) => Read(key, defaultValue);
        public short GetShort(string key) => Read(key, (short)0);
        public char GetChar(string key) => Read(key, '\0');
        public string GetString(string key) => Read<string>(key, null);
        public string GetString(string key, string defaultValue) => Read<string>(key, null) ?? defaultValue;
        public Java.Lang.ICharSequence GetCharSequence(string key)
        {
            string text = GetString(key);
            return text == null ? null : new Java.Lang.String(text);
        }
        public string[] GetStringArray(string key) => Read<string[]>(key, null);
        public int[] GetIntArray(string key) => Read<int[]>(key, null);
        public long[] GetLongArray(string key) => Read<long[]>(key, null);
        public float[] GetFloatArray(string key) => Read<float[]>(key, null);
        public double[] GetDoubleArray(string key) => Read<double[]>(key, null);
        public bool[] GetBooleanArray(string key) => Read<bool[]>(key, null);
        public IList<string> GetStringArrayList(string key) => Read<List<string>>(key, null);
        public Bundle GetBundle(string key) => Read<Bundle>(key, null);
        public Java.Lang.Object GetParcelable(string key) => Read<Java.Lang.Object>(key, null);
        public IParcelable[] GetParcelableArray(string key) => Read<IParcelable[]>(key, null);

        public int DescribeContents() => 0;

        public void WriteToParcel(Parcel dest, [GeneratedEnum] ParcelableWriteFlags flags)
        {
            dest.WriteBundle(this);
        }

        public override string ToString()
        {
            return "Bundle[{" + string.Join(", ", map.Select(p => p.Key + "=" + Show(p.Value))) + "}]";
        }

        static string Show(object value)
        {
            if (value is System.Collections.IEnumerable list && !(value is string))
            {
                return "[" + string.Join(", ", list.Cast<object>()) + "]";
            }
            return value?.ToString() ?? "null";
        }
    }

    public partial interface IBinder : IJavaObject
    {
    }

    /// <summary>A binder a bound service hands out (the stand-in does not bind).</summary>
    public partial class Binder : Java.Lang.Object, IBinder
    {
    }

    public partial class RemoteException : Java.Lang.Exception
    {
        public RemoteException()
        {
        }

        public RemoteException(string message) : base(message)
        {
        }
    }

    /// <summary>The main looper (the host's main queue) or a worker's.</summary>
    public sealed partial class Looper : Java.Lang.Object
    {
        static readonly Looper main = new Looper();

        Looper()
        {
        }

        public static Looper MainLooper => main;

        /// <summary>The looper of the calling thread: the main looper on the main thread, none elsewhere.</summary>
        public static Looper MyLooper() => Host.IsMainThread ? main : null;

        /// <summary>
        /// Empty in this stub: Android gives the calling thread its own looper, but here MyLooper
        /// stays null off the main thread.
        /// </summary>
        public static void Prepare()
        {
        }

        public bool IsCurrentThread => Host.IsMainThread;
    }

    /// <summary>Posts work to the main queue; RemoveCallbacks takes back what this handler posted.</summary>
    public partial class Handler : Java.Lang.Object
    {
        readonly object token = new object();
        readonly Action<Message> handleMessage;

        public Handler()
        {
        }

        /// <summary>
        /// The looper is ignored in this stub and work always goes to the host's main queue, unlike
        /// Android, which runs it on the given looper's thread.
        /// </summary>
        public Handler(Looper looper)
        {
        }

        public Handler(Action<Message> handler)
        {
            handleMessage = handler;
        }

        public Handler(Looper looper, Action<Message> handler)
        {
            handleMessage = handler;
        }

        public Looper Looper => Looper.MainLooper;

        public bool Post(Action action)
        {
            Host.PostDelayed(action, 0, token);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            Host.PostDelayed(action, delayMillis, token);
            return true;
        }

        public bool PostAtTime(Action action, long uptimeMillis)
        {
            return PostDelayed(action, uptimeMillis - SystemClock.UptimeMillis());
        }

        public void RemoveCallbacks(Action action)
        {
            Host.RemoveCallbacks(action, token);
        }

        /// <summary>Removes every posted callback and message of this handler (token null) as Android does.</summary>
        public void RemoveCallbacksAndMessages(Java.Lang.Object token)
        {
            // The token argument is ignored, so a non-null token also removes everything this
            // handler posted, unlike Android, which then removes only matching items.
            Host.RemoveToken(this.token);
        }

        public bool SendMessage(Message msg)
        {
            return SendMessageDelayed(msg, 0);
        }

        public bool SendEmptyMessage(int what)
        {
            return SendMessage(new Message { What = what });
        }

        public bool SendMessageDelayed(Message msg, long delayMillis)
        {
            msg.Target = this;
            Host.PostDelayed(() => DispatchMessage(msg), delayMillis, token);
            return true;
        }

        public void DispatchMessage(Message msg)
        {
            if (handleMessage != null)
            {
                handleMessage(msg);
            }
            else
            {
                HandleMessage(msg);
            }
        }

        public virtual void HandleMessage(Message msg)
        {
        }
    }

    public sealed partial class Message : Java.Lang.Object
    {
        public int What { get; set; }
        public int Arg1 { get; set; }
        public int Arg2 { get; set; }
        public Java.Lang.Object Obj { get; set; }
        public Handler Target { get; set; }
        public Bundle Data { get; set; } = new Bundle();

        public static Message Obtain() => new Message();

        public static Message Obtain(Handler h, int what) => new Message { Target = h, What = what };

        public void SendToTarget() => Target?.SendMessage(this);
    }

    public static partial class SystemClock
    {
        public static long UptimeMillis() => Host.Uptime;

        /// <summary>
        /// Both return uptime in this stub; Android's ElapsedRealtime also counts deep sleep, and
        /// CurrentThreadTimeMillis measures the thread's own running time.
        /// </summary>
        public static long ElapsedRealtime() => Host.Uptime;

        public static long CurrentThreadTimeMillis() => Host.Uptime;

        public static void Sleep(long ms) => System.Threading.Thread.Sleep((int)ms);
    }

    public enum BuildVersionCodes
    {
        Base = 1,
        Base11 = 2,
        Cupcake = 3,
        Donut = 4,
        Eclair = 5,
        Eclair01 = 6,
        EclairMr1 = 7,
        Froyo = 8,
        Gingerbread = 9,
        GingerbreadMr1 = 10,
        Honeycomb = 11,
        HoneycombMr1 = 12,
        HoneycombMr2 = 13,
        IceCreamSandwich = 14,
        IceCreamSandwichMr1 = 15,
        JellyBean = 16,
        JellyBeanMr1 = 17,
        JellyBeanMr2 = 18,
        Kitkat = 19,
        KitkatWatch = 20,
        Lollipop = 21,
        LollipopMr1 = 22,
        M = 23,
        N = 24,
        NMr1 = 25,
        O = 26,
        OMr1 = 27,
        P = 28,
        CurDevelopment = 10000,
    }

    public partial class Build : Java.Lang.Object
    {
        /// <summary>
        /// Fixed values in this stub; on Android these describe the actual device.
        /// </summary>
        public static string Manufacturer => "StandIn";
        public static string Model => "Headless";
        public static string Brand => "standin";
        public static string Device => "standin";
        public static string Product => "standin";
        public static string Hardware => "standin";
        public static string Serial => "unknown";
        public static string Fingerprint => "standin/headless/8.1.0";

        public partial class VERSION : Java.Lang.Object
        {
            /// <summary>The stand-in is Android 8.1 (API 27, O MR1) throughout.</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.OMr1;
            public static string Release => "8.1.0";
            public static string Sdk => "27";
            public static string Codename => "REL";
            public static string Incremental => "1";
        }

        public partial class VERSION_CODES : Java.Lang.Object
        {
            public const BuildVersionCodes Lollipop = BuildVersionCodes.Lollipop;
            public const BuildVersionCodes LollipopMr1 = BuildVersionCodes.LollipopMr1;
            public const BuildVersionCodes M = BuildVersionCodes.M;
            public const BuildVersionCodes N = BuildVersionCodes.N;
            public const BuildVersionCodes NMr1 = BuildVersionCodes.NMr1;
            public const BuildVersionCodes O = BuildVersionCodes.O;
            public const BuildVersionCodes OMr1 = BuildVersionCodes.OMr1;
            public const BuildVersionCodes P = BuildVersionCodes.P;
        }
    }

    /// <summary>Cancels an operation it is handed to (fingerprint authentication).</summary>
    public sealed partial class CancellationSignal : Java.Lang.Object
    {
        readonly List<Action> listeners = new List<Action>();

        public bool IsCanceled { get; private set; }

        public void Cancel()
        {
            if (IsCanceled)
            {
                return;
            }
            IsCanceled = true;
            foreach (Action listener in listeners.ToList())
            {
                listener();
            }
        }

        /// <summary>
        /// A listener added after Cancel never runs in this stub, while Android's
        /// SetOnCancelListener calls it at once on a signal that is already cancelled.
        /// </summary>
        internal void OnCancel(Action action)
        {
            listeners.Add(action);
        }
    }

    /// <summary>Ticks every interval on the main thread until the total time is over, then OnFinish.</summary>
    public abstract partial class CountDownTimer : Java.Lang.Object
    {
        readonly long millisInFuture;
        readonly long countdownInterval;
        readonly object token = new object();
        long stopAt;
        bool cancelled;

        protected CountDownTimer(long millisInFuture, long countDownInterval)
        {
            this.millisInFuture = millisInFuture;
            countdownInterval = countDownInterval;
        }

        public abstract void OnFinish();

        public abstract void OnTick(long millisUntilFinished);

        public CountDownTimer Start()
        {
            lock (token)
            {
                cancelled = false;
                Host.RemoveToken(token);
                if (millisInFuture <= 0)
                {
                    // Posted to the queue in this stub, whereas Android calls OnFinish directly
                    // inside Start when the time is not positive.
                    Host.PostDelayed(OnFinish, 0, token);
                    return this;
                }
                stopAt = SystemClock.UptimeMillis() + millisInFuture;
                Host.PostDelayed(Tick, 0, token);
            }
            return this;
        }

        public void Cancel()
        {
            lock (token)
            {
                cancelled = true;
                Host.RemoveToken(token);
            }
        }

        void Tick()
        {
            if (cancelled)
            {
                return;
            }
            long left = stopAt - SystemClock.UptimeMillis();
            if (left <= 0)
            {
                OnFinish();
                return;
            }
            if (left < countdownInterval)
            {
                Host.PostDelayed(Tick, left, token);
                return;
            }
            OnTick(left);
            // The next tick waits a full interval here, while Android subtracts the time OnTick
            // took from that delay.
            Host.PostDelayed(Tick, countdownInterval, token);
        }
    }

    /// <summary>External storage: a folder "external" in the device's data folder.</summary>
    public partial class Environment : Java.Lang.Object
    {
        public static string DirectoryPictures => "Pictures";
        public static string DirectoryDownloads => "Download";
        public static string DirectoryDocuments => "Documents";
        public static string DirectoryDcim => "DCIM";
        public static string DirectoryMusic => "Music";
        public static string MediaMounted => "mounted";

        public static string ExternalStorageState => MediaMounted;

        public static Java.IO.File ExternalStorageDirectory => Folder(null);

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            return Folder(type);
        }

        static Java.IO.File Folder(string type)
        {
            string path = Path.Combine(Host.DataDir ?? Path.GetTempPath(), "external");
            if (type != null)
            {
                path = Path.Combine(path, type);
            }
            // The folder is created here, whereas Android's GetExternalStoragePublicDirectory does
            // not create it.
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }

    [Flags]
    public enum WakeLockFlags
    {
        Partial = 1,
        ScreenDim = 6,
        ScreenBright = 10,
        Full = 26,
        ProximityScreenOff = 32,
        AcquireCausesWakeup = 0x10000000,
        OnAfterRelease = 0x20000000,
    }

    /// <summary>Wake locks are kept (held or not) and otherwise ignored: the stand-in never sleeps.</summary>
    public partial class PowerManager : Java.Lang.Object
    {
        public static readonly List<WakeLock> WakeLocks = new List<WakeLock>();
        public static readonly HashSet<string> IgnoringBatteryOptimizations = new HashSet<string>();

        /// <summary>
        /// Fixed in this stub: the screen always counts as on and interactive and the device never
        /// idles, whatever Android would report.
        /// </summary>
        public bool IsInteractive => true;

        public bool IsScreenOn => true;

        public bool IsDeviceIdleMode => false;

        public bool IsIgnoringBatteryOptimizations(string packageName)
        {
            lock (IgnoringBatteryOptimizations)
            {
                return IgnoringBatteryOptimizations.Contains(packageName);
            }
        }

        public WakeLock NewWakeLock([GeneratedEnum] WakeLockFlags levelAndFlags, string tag)
        {
            var wakeLock = new WakeLock(levelAndFlags, tag);
            lock (WakeLocks)
            {
                WakeLocks.Add(wakeLock);
            }
            return wakeLock;
        }

        public sealed partial class WakeLock : Java.Lang.Object
        {
            int count;

            internal WakeLock(WakeLockFlags flags, string tag)
            {
                Flags = flags;
                Tag = tag;
            }

            public WakeLockFlags Flags { get; }

            public string Tag { get; }

            public bool IsHeld => count > 0;

            public void Acquire()
            {
                count++;
            }

            public void Acquire(long timeout)
            {
                count++;
                Host.PostDelayed(Release, timeout, this);
            }

            public void Release()
            {
                // Releasing a lock that is not held is ignored here, while Android throws for an
                // under-locked reference-counted lock.
                if (count > 0)
                {
                    count--;
                }
            }

            /// <summary>
            /// Empty in this stub, so locks stay reference-counted, whereas on Android passing
            /// false makes one Release free the lock however often it was acquired.
            /// </summary>
            public void SetReferenceCounted(bool value)
            {
            }
        }
    }

    /// <summary>Vibrations are recorded in Host.Log.</summary>
    public partial class Vibrator : Java.Lang.Object
    {
        public bool IsVibrating { get; private set; }

        public bool HasVibrator => true;

        public void Vibrate(long milliseconds)
        {
            IsVibrating = true;
            Host.Record("vibrate " + milliseconds + " ms");
        }

        public void Vibrate(long[] pattern, int repeat)
        {
            IsVibrating = true;
            Host.Record("vibrate [" + string.Join(",", pattern ?? new long[0]) + "] repeat " + repeat);
        }

        public void Cancel()
        {
            IsVibrating = false;
            Host.Record("vibrate cancel");
        }
    }
}
