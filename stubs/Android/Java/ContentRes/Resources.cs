// Stands in for Android.Content.Res.Resources: strings, arrays, plurals, colours, drawables and identifiers over the stand-in's resource table (AndroidStandIn.Res).
using System;
using System.Linq;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using AndroidStandIn;

namespace Android.Content.Res
{
    public partial class Resources : Java.Lang.Object
    {
        static readonly DisplayMetrics systemMetrics = new DisplayMetrics();
        static Resources system;

        readonly Context context;
        readonly Configuration configuration;

        public Resources(Context context)
        {
            this.context = context;
            configuration = new Configuration(DisplayMetrics);
        }

        public Resources(AssetManager assets, DisplayMetrics metrics, Configuration config)
        {
            configuration = config ?? new Configuration(metrics ?? systemMetrics);
        }

        public Resources(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            configuration = new Configuration(DisplayMetrics);
        }

        public static Resources System
        {
            get { return system ?? (system = new Resources(null, null, null)); }
        }

        public virtual DisplayMetrics DisplayMetrics
        {
            get { return systemMetrics; }
        }

        public virtual Configuration Configuration
        {
            get { return configuration; }
        }

        public virtual string GetString(int id)
        {
            return AndroidStandIn.Res.GetString(id);
        }

        public virtual string GetString(int id, params Java.Lang.Object[] formatArgs)
        {
            return AndroidStandIn.Res.Format(AndroidStandIn.Res.GetString(id), formatArgs);
        }

        public virtual string GetText(int id)
        {
            return AndroidStandIn.Res.GetString(id);
        }

        public virtual string[] GetStringArray(int id)
        {
            return AndroidStandIn.Res.GetStringArray(id);
        }

        public virtual string[] GetTextArray(int id)
        {
            return AndroidStandIn.Res.GetStringArray(id);
        }

        public virtual Java.Lang.ICharSequence[] GetTextArrayFormatted(int id)
        {
            return AndroidStandIn.Res.GetStringArray(id).Select(s => (Java.Lang.ICharSequence)new Java.Lang.String(s)).ToArray();
        }

        public virtual int[] GetIntArray(int id)
        {
            return AndroidStandIn.Res.GetStringArray(id).Select(s => int.Parse(s, global::System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        }

        public virtual string GetQuantityString(int id, int quantity)
        {
            return AndroidStandIn.Res.GetQuantityString(id, quantity);
        }

        public virtual string GetQuantityString(int id, int quantity, params Java.Lang.Object[] formatArgs)
        {
            return AndroidStandIn.Res.Format(AndroidStandIn.Res.GetQuantityString(id, quantity), formatArgs);
        }

        public virtual Android.Graphics.Color GetColor(int id)
        {
            return new Android.Graphics.Color(AndroidStandIn.Res.GetColor(id));
        }

        public virtual Android.Graphics.Color GetColor(int id, Theme theme)
        {
            // The theme is ignored here; Android uses it to resolve theme attributes inside colour
            // state lists.
            return new Android.Graphics.Color(AndroidStandIn.Res.GetColor(id));
        }

        public virtual ColorStateList GetColorStateList(int id)
        {
            return ColorStateList.FromResource(id);
        }

        public virtual float GetDimension(int id)
        {
            string value = AndroidStandIn.Res.GetValue(id);
            if (value == null)
            {
                throw new NotFoundException("Dimension resource ID #0x" + id.ToString("x"));
            }
            return ParseDimension(value, DisplayMetrics);
        }

        public virtual int GetDimensionPixelSize(int id)
        {
            // Math.Round rounds halves to even and lets small sizes become 0. Android adds 0.5 and
            // keeps any nonzero size at least 1 px: 2.5 gives 2 here and 3 on Android, and 0.3
            // gives 0 here and 1 on Android.
            return (int)Math.Round(GetDimension(id));
        }

        public virtual int GetInteger(int id)
        {
            // An id with no value makes int.Parse throw ArgumentNullException here, where Android
            // throws Resources.NotFoundException. GetBoolean does the same through bool.Parse.
            return int.Parse(AndroidStandIn.Res.GetValue(id), global::System.Globalization.CultureInfo.InvariantCulture);
        }

        public virtual bool GetBoolean(int id)
        {
            return bool.Parse(AndroidStandIn.Res.GetValue(id));
        }

        internal static float ParseDimension(string value, DisplayMetrics metrics)
        {
            string v = value.Trim();
            string unit = new string(v.SkipWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
            float number = float.Parse(v.Substring(0, v.Length - unit.Length), global::System.Globalization.CultureInfo.InvariantCulture);
            switch (unit)
            {
                case "dp":
                case "dip":
                    return TypedValue.ApplyDimension(ComplexUnitType.Dip, number, metrics);
                case "sp":
                    return TypedValue.ApplyDimension(ComplexUnitType.Sp, number, metrics);
                case "pt":
                    return TypedValue.ApplyDimension(ComplexUnitType.Pt, number, metrics);
                case "in":
                    return TypedValue.ApplyDimension(ComplexUnitType.In, number, metrics);
                case "mm":
                    return TypedValue.ApplyDimension(ComplexUnitType.Mm, number, metrics);
                default:
                    return number;
            }
        }

        public virtual Drawable GetDrawable(int id)
        {
            return Drawables.Load(id);
        }

        public virtual Drawable GetDrawable(int id, Theme theme)
        {
            // The theme is ignored here, as in GetColor.
            return Drawables.Load(id);
        }

        public virtual int GetIdentifier(string name, string defType, string defPackage)
        {
            if (string.IsNullOrEmpty(name))
            {
                return 0;
            }
            string type = defType;
            string package = defPackage;
            int colon = name.IndexOf(':');
            if (colon >= 0)
            {
                package = name.Substring(0, colon);
                name = name.Substring(colon + 1);
            }
            int slash = name.IndexOf('/');
            if (slash >= 0)
            {
                type = name.Substring(0, slash);
                name = name.Substring(slash + 1);
            }
            if (package == "android")
            {
                return AndroidStandIn.Res.IdOf("@android:" + type + "/" + name);
            }
            return AndroidStandIn.Res.Id(type, name);
        }

        public virtual string GetResourceName(int resid)
        {
            string name = AndroidStandIn.Res.FullNameOf(resid);
            if (name == null)
            {
                throw new NotFoundException("Unable to find resource ID #0x" + resid.ToString("x"));
            }
            return name;
        }

        public virtual string GetResourceEntryName(int resid)
        {
            string name = GetResourceName(resid);
            return name.Substring(name.IndexOf('/') + 1);
        }

        public virtual string GetResourceTypeName(int resid)
        {
            string type = AndroidStandIn.Res.TypeOf(resid);
            if (type == null)
            {
                throw new NotFoundException("Unable to find resource ID #0x" + resid.ToString("x"));
            }
            return type;
        }

        public virtual TypedArray ObtainTypedArray(int id)
        {
            return new TypedArray(this, AndroidStandIn.Res.GetArrayItems(id));
        }

        public Theme NewTheme()
        {
            return new Theme(this);
        }

        public partial class Theme : Java.Lang.Object
        {
            public Theme(Resources resources)
            {
                Resources = resources;
            }

            public Theme(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public Resources Resources { get; }

            /// <summary>The styles applied to this theme, in order.</summary>
            public global::System.Collections.Generic.List<int> AppliedStyles { get; } = new global::System.Collections.Generic.List<int>();

            public void ApplyStyle(int resId, bool force)
            {
                // The force flag is ignored here; on Android, false leaves attributes the theme
                // already has unchanged.
                AppliedStyles.Add(resId);
            }
        }

        public partial class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException()
            {
            }

            public NotFoundException(string name) : base(name)
            {
            }
        }
    }
}
