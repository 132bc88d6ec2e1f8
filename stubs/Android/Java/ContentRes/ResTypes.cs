// Stands in for Android.Content.Res.AssetManager (reads the app's Assets folder), Configuration (the screen in dp) and TypedArray (an obtained array resource).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using AndroidStandIn;

namespace Android.Content.Res
{
    public sealed partial class AssetManager : Java.Lang.Object
    {
        readonly string directory;

        public AssetManager()
        {
        }

        public AssetManager(Context context)
        {
        }

        public AssetManager(string directory)
        {
            this.directory = directory;
        }

        /// <summary>The folder the assets are read from (the host's Assets folder unless given).</summary>
        public string Directory
        {
            get { return directory ?? Host.AssetsDir; }
        }

        string PathOf(string fileName)
        {
            if (Directory == null)
            {
                throw new Java.IO.FileNotFoundException(fileName);
            }
            string path = Path.Combine(Directory, fileName.Replace('/', Path.DirectorySeparatorChar));
            if (!File.Exists(path))
            {
                throw new Java.IO.FileNotFoundException(fileName);
            }
            return path;
        }

        public Stream Open(string fileName)
        {
            return File.OpenRead(PathOf(fileName));
        }

        public string[] List(string path)
        {
            string dir = Path.Combine(Directory ?? string.Empty, path ?? string.Empty);
            if (!System.IO.Directory.Exists(dir))
            {
                return new string[0];
            }
            return System.IO.Directory.GetFileSystemEntries(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }
    }

    public partial class Configuration : Java.Lang.Object
    {
        public Configuration()
        {
            ScreenWidthDp = 360;
            ScreenHeightDp = 640;
            // The parameterless constructor fixes a 360 by 640 dp screen at 320 dpi in this stub,
            // whereas Android's new Configuration() leaves these fields undefined, at 0.
            DensityDpi = 320;
        }

        public Configuration(DisplayMetrics metrics) : this()
        {
            if (metrics != null && metrics.Density > 0)
            {
                ScreenWidthDp = (int)(metrics.WidthPixels / metrics.Density);
                ScreenHeightDp = (int)(metrics.HeightPixels / metrics.Density);
                DensityDpi = metrics.DensityDpi;
            }
        }

        public Configuration(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public int ScreenWidthDp { get; set; }

        public int ScreenHeightDp { get; set; }

        public int DensityDpi { get; set; }
    }

    public partial class TypedArray : Java.Lang.Object
    {
        readonly Resources resources;
        readonly string[] items;
        bool recycled;

        public TypedArray(Resources resources, string[] items)
        {
            this.resources = resources;
            this.items = items ?? new string[0];
        }

        public TypedArray(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            items = new string[0];
        }

        public bool IsRecycled
        {
            get { return recycled; }
        }

        public int Length()
        {
            return items.Length;
        }

        public int IndexCount
        {
            // This stub counts every slot, null ones included, while Android's IndexCount counts
            // only the indices that actually hold a value.
            get { return items.Length; }
        }

        string Raw(int index)
        {
            if (recycled)
            {
                throw new Java.Lang.RuntimeException("Cannot make calls to a recycled instance!");
            }
            return index >= 0 && index < items.Length ? items[index] : null;
        }

        public bool HasValue(int index)
        {
            return Raw(index) != null;
        }

        public int GetResourceId(int index, int defValue)
        {
            string raw = Raw(index);
            int id = AndroidStandIn.Res.IdOf(raw);
            return id == 0 ? defValue : id;
        }

        public string GetString(int index)
        {
            string raw = Raw(index);
            return raw == null ? null : AndroidStandIn.Res.Resolve(raw);
        }

        public string GetText(int index)
        {
            return GetString(index);
        }

        public int GetInt(int index, int defValue)
        {
            string value = GetString(index);
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defValue;
        }

        public int GetInteger(int index, int defValue)
        {
            return GetInt(index, defValue);
        }

        public float GetFloat(int index, float defValue)
        {
            string value = GetString(index);
            return float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : defValue;
        }

        public bool GetBoolean(int index, bool defValue)
        {
            string value = GetString(index);
            return bool.TryParse(value, out bool b) ? b : defValue;
        }

        public int GetColor(int index, int defValue)
        {
            string raw = Raw(index);
            if (raw == null)
            {
                return defValue;
            }
            int id = AndroidStandIn.Res.IdOf(raw);
            return id != 0 ? AndroidStandIn.Res.GetColor(id) : AndroidStandIn.Res.ParseColor(raw);
        }

        public Drawable GetDrawable(int index)
        {
            int id = GetResourceId(index, 0);
            return id == 0 ? null : Drawables.Load(id);
        }

        public void Recycle()
        {
            // A second Recycle is ignored here, while Android throws a RuntimeException for an
            // array that is recycled twice.
            recycled = true;
        }
    }
}
