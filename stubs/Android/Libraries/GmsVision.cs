// Stands in for Google Play services' Vision (Android.Gms.Vision, .Barcodes): the device's camera hands the started
// camera sources a code (AndroidStandIn.Camera.Scan), which reaches the detector's processor and its trackers as on a phone.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.Gms.Vision
{
    public enum CameraFacing
    {
        Back = 0,
        Front = 1
    }

    public partial class Detector : Java.Lang.Object
    {
        IProcessor _processor;

        /// <summary>
        /// Always true here; in Play services it stays false until the detector's native parts have
        /// been downloaded.
        /// </summary>
        public virtual bool IsOperational => true;

        public void SetProcessor(IProcessor processor)
        {
            _processor = processor;
        }

        public void Release()
        {
            _processor?.Release();
            _processor = null;
        }

        internal void ReceiveFrame(List<Java.Lang.Object> items)
        {
            _processor?.ReceiveDetections(new Detections(items));
        }

        public partial class Detections : Java.Lang.Object
        {
            public Detections(IList<Java.Lang.Object> items)
            {
                Items = items;
            }

            public IList<Java.Lang.Object> Items { get; }
        }

        public partial interface IProcessor
        {
            void ReceiveDetections(Detections detections);
            void Release();
        }
    }

    public partial class Tracker : Java.Lang.Object
    {
        public virtual void OnNewItem(int idValue, Java.Lang.Object item)
        {
        }

        public virtual void OnUpdate(Detector.Detections detections, Java.Lang.Object item)
        {
        }

        public virtual void OnMissing(Detector.Detections detections)
        {
        }

        public virtual void OnDone()
        {
        }
    }

    // One tracker per detected item, made by the factory when the item first shows; told when it goes missing.
    public partial class MultiProcessor : Java.Lang.Object, Detector.IProcessor
    {
        readonly IFactory _factory;
        readonly Dictionary<string, (int Id, Tracker Tracker)> _trackers = new Dictionary<string, (int, Tracker)>();
        int _nextId;

        MultiProcessor(IFactory factory)
        {
            _factory = factory;
        }

        public void ReceiveDetections(Detector.Detections detections)
        {
            var seen = new HashSet<string>();
            foreach (var item in detections.Items)
            {
                // Items are told apart by their text, a barcode's format and raw value, so two
                // equal codes in one frame share a single tracker; Play services keys detections
                // by their ids.
                string key = item.ToString();
                seen.Add(key);
                if (!_trackers.TryGetValue(key, out var entry))
                {
                    entry = (_nextId++, _factory.Create(item));
                    _trackers[key] = entry;
                    entry.Tracker.OnNewItem(entry.Id, item);
                }
                entry.Tracker.OnUpdate(detections, item);
            }
            foreach (var key in _trackers.Keys.Where(k => !seen.Contains(k)).ToList())
            {
                var tracker = _trackers[key].Tracker;
                _trackers.Remove(key);
                // A tracker is ended after its first missing frame; Play services' MultiProcessor
                // waits a number of gap frames before OnDone.
                tracker.OnMissing(detections);
                tracker.OnDone();
            }
        }

        public void Release()
        {
            foreach (var entry in _trackers.Values)
            {
                entry.Tracker.OnDone();
            }
            _trackers.Clear();
        }

        public partial interface IFactory
        {
            Tracker Create(Java.Lang.Object item);
        }

        public partial class Builder : Java.Lang.Object
        {
            readonly IFactory _factory;

            public Builder(IFactory factory)
            {
                _factory = factory;
            }

            public MultiProcessor Build()
            {
                return new MultiProcessor(_factory);
            }
        }
    }

    public partial class CameraSource : Java.Lang.Object
    {
        internal static readonly List<CameraSource> Running = new List<CameraSource>();

        CameraSource(Detector detector)
        {
            Detector = detector;
        }

        public Detector Detector { get; }
        public CameraFacing Facing { get; private set; }
        public float RequestedFps { get; private set; }
        public bool AutoFocusEnabled { get; private set; }
        public (int Width, int Height) RequestedPreviewSize { get; private set; }

        public CameraSource Start()
        {
            // No camera is opened and no camera permission is checked; the source only joins the
            // list that Scan feeds.
            lock (Running)
            {
                if (!Running.Contains(this))
                {
                    Running.Add(this);
                }
            }
            return this;
        }

        public void Stop()
        {
            lock (Running)
            {
                Running.Remove(this);
            }
        }

        public void Release()
        {
            Stop();
            Detector.Release();
        }

        public partial class Builder : Java.Lang.Object
        {
            readonly CameraSource _source;

            public Builder(Context context, Detector detector)
            {
                _source = new CameraSource(detector);
            }

            /// <summary>
            /// Preview size, facing, frame rate and focus are stored only; the frames Scan delivers
            /// do not depend on them.
            /// </summary>
            public Builder SetRequestedPreviewSize(int width, int height)
            {
                _source.RequestedPreviewSize = (width, height);
                return this;
            }

            public Builder SetFacing(CameraFacing facing)
            {
                _source.Facing = facing;
                return this;
            }

            public Builder SetRequestedFps(float fps)
            {
                _source.RequestedFps = fps;
                return this;
            }

            public Builder SetAutoFocusEnabled(bool enabled)
            {
                _source.AutoFocusEnabled = enabled;
                return this;
            }

            public CameraSource Build()
            {
                return _source;
            }
        }
    }
}

namespace Android.Gms.Vision.Barcodes
{
    [Flags]
    public enum BarcodeFormat
    {
        Code128 = 1,
        Code39 = 2,
        Code93 = 4,
        Codabar = 8,
        DataMatrix = 16,
        Ean13 = 32,
        Ean8 = 64,
        Itf = 128,
        QrCode = 256,
        UpcA = 512,
        UpcE = 1024
    }

    public partial class Barcode : Java.Lang.Object
    {
        public Barcode(string rawValue, BarcodeFormat format)
        {
            RawValue = rawValue;
            DisplayValue = rawValue;
            Format = format;
        }

        public string RawValue { get; }
        public string DisplayValue { get; }
        public BarcodeFormat Format { get; }

        public override string ToString()
        {
            return Format + ":" + RawValue;
        }
    }

    public partial class BarcodeDetector : Detector
    {
        BarcodeDetector(BarcodeFormat formats)
        {
            Formats = formats;
        }

        public BarcodeFormat Formats { get; }

        public partial class Builder : Java.Lang.Object
        {
            BarcodeFormat _formats = (BarcodeFormat)(-1);

            public Builder(Context context)
            {
            }

            public Builder SetBarcodeFormats(BarcodeFormat formats)
            {
                _formats = formats;
                return this;
            }

            public BarcodeDetector Build()
            {
                return new BarcodeDetector(_formats);
            }
        }
    }
}

namespace AndroidStandIn
{
    using Android.Gms.Vision;
    using Android.Gms.Vision.Barcodes;

    // The phone's camera as the device plays it: a code held before the running camera for one frame, then taken away.
    public static partial class Camera
    {
        public static bool IsRunning
        {
            get { lock (CameraSource.Running) return CameraSource.Running.Count > 0; }
        }

        public static BarcodeFormat FormatOf(string code)
        {
            // The format is guessed from the text alone: 13 digits give Ean13, 12 give UpcA, text
            // starting 01 and longer than 16 gives DataMatrix, anything else Code128; a phone
            // reports the printed symbol's real format.
            bool digits = code.All(char.IsDigit);
            if (digits && code.Length == 13) return BarcodeFormat.Ean13;
            if (digits && code.Length == 8) return BarcodeFormat.Ean8;
            if (digits && code.Length == 12) return BarcodeFormat.UpcA;
            if (code.StartsWith("01") && code.Length > 16) return BarcodeFormat.DataMatrix;
            return BarcodeFormat.Code128;
        }

        // Returns false when no camera is running or its detector doesn't read this kind of code.
        public static bool Scan(string code)
        {
            List<CameraSource> running;
            lock (CameraSource.Running)
            {
                running = CameraSource.Running.ToList();
            }
            var format = FormatOf(code);
            bool read = false;
            foreach (var source in running)
            {
                if (source.Detector is BarcodeDetector barcodes && (barcodes.Formats & format) == 0)
                {
                    continue;
                }
                read = true;
                source.Detector.ReceiveFrame(new List<Java.Lang.Object> { new Barcode(code, format) });
                source.Detector.ReceiveFrame(new List<Java.Lang.Object>());
            }
            return read;
        }
    }
}
