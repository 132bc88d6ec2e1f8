// Stands in for Xamarin.Android's Java.Lang.Object: the base of every Java peer, with a handle and the boxing conversions.
using System;
using System.Threading;
using Android.Runtime;

namespace Java.Lang
{
    public partial class Object : IDisposable, IJavaObject
    {
        static long lastHandle;

        IntPtr handle;
        bool disposed;

        public Object()
        {
            handle = NewHandle();
        }

        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
            // As on Xamarin: a peer made over IntPtr.Zero has no Java object until SetHandle gives it one.
            this.handle = handle;
        }

        internal static IntPtr NewHandle()
        {
            // Each new peer gets a fresh nonzero multiple of 8 from a shared counter, and no Java
            // object lies behind it, unlike Xamarin.
            return new IntPtr(Interlocked.Increment(ref lastHandle) * 8);
        }

        public IntPtr Handle
        {
            get { return handle; }
        }

        public bool IsDisposed
        {
            get { return disposed; }
        }

        public virtual Java.Interop.JniPeerMembers JniPeerMembers
        {
            get { return null; }
        }

        protected virtual IntPtr ThresholdClass
        {
            get { return IntPtr.Zero; }
        }

        protected virtual Type ThresholdType
        {
            get { return GetType(); }
        }

        public Class Class
        {
            get { return Class.FromType(GetType()); }
        }

        protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
        {
            handle = value;
            if (value != IntPtr.Zero)
            {
                AndroidStandIn.Jni.Bind(value, this);
            }
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            Dispose(true);
            disposed = true;
            if (handle != IntPtr.Zero)
            {
                AndroidStandIn.Jni.Release(handle);
            }
            handle = IntPtr.Zero;
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public override string ToString()
        {
            // This gives the managed type's full name, while Xamarin returns Java's toString, by
            // default the Java class name, '@' and a hex hash.
            return base.ToString();
        }

        public static implicit operator Object(bool value)
        {
            return new Boolean(value);
        }

        public static implicit operator Object(int value)
        {
            return new Integer(value);
        }

        public static implicit operator Object(long value)
        {
            return new Long(value);
        }

        public static implicit operator Object(float value)
        {
            return new Float(value);
        }

        public static implicit operator Object(double value)
        {
            return new Double(value);
        }

        // A Java array of objects, as Xamarin converts a managed one.
        public static implicit operator Object(Object[] value)
        {
            return value == null ? null : new ObjectArray(value);
        }

        public static implicit operator Object(string value)
        {
            return value == null ? null : new String(value);
        }

        public static explicit operator bool(Object value)
        {
            return ((Boolean)value).BooleanValue();
        }

        public static explicit operator int(Object value)
        {
            return ((Integer)value).IntValue();
        }

        public static explicit operator long(Object value)
        {
            if (value is Integer i)
            {
                return i.IntValue();
            }
            return ((Long)value).LongValue();
        }

        public static explicit operator float(Object value)
        {
            if (value is Double d)
            {
                return (float)d.DoubleValue();
            }
            return ((Float)value).FloatValue();
        }

        public static explicit operator double(Object value)
        {
            if (value is Float f)
            {
                return f.FloatValue();
            }
            return ((Double)value).DoubleValue();
        }

        public static explicit operator string(Object value)
        {
            return value == null ? null : value.ToString();
        }
    }
}
