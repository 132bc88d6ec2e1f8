// Stands in for Xamarin.Android's Android.Runtime: handle ownership, IJavaObject, the binding attributes and JavaCast.
using System;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
    }

    public partial interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Field | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Struct | AttributeTargets.Enum, AllowMultiple = false)]
    public sealed partial class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public RegisterAttribute(string name, string signature, string connector)
        {
            Name = name;
            Signature = signature;
            Connector = connector;
        }

        public string Name { get; set; }

        public string Signature { get; set; }

        public string Connector { get; set; }

        public bool DoNotGenerateAcw { get; set; }

        public int ApiSince { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue, AllowMultiple = false)]
    public sealed partial class GeneratedEnumAttribute : Attribute
    {
    }

    public static partial class Extensions
    {
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
        {
            if (instance == null)
            {
                return null;
            }
            if (instance is TResult result)
            {
                return result;
            }
            // A value that crossed the JNI boundary: the handle may carry a peer of the asked type.
            if (AndroidStandIn.Jni.Lookup(instance.Handle) is TResult peer)
            {
                return peer;
            }
            // This stub only returns a peer already registered for the handle and throws
            // otherwise. Xamarin.Android instead wraps the handle in a new instance of the asked
            // type whenever the Java object is of that type.
            throw new InvalidCastException("Unable to convert instance of type '" + instance.GetType().FullName + "' to type '" + typeof(TResult).FullName + "'.");
        }
    }

    public static partial class JNIEnv
    {
        public static IntPtr NewString(string text)
        {
            if (text == null)
            {
                return IntPtr.Zero;
            }
            return AndroidStandIn.Jni.NewLocalRef(text);
        }

        public static string GetString(IntPtr value, JniHandleOwnership transfer)
        {
            if (value == IntPtr.Zero)
            {
                return null;
            }
            object o = AndroidStandIn.Jni.Lookup(value);
            AndroidStandIn.Jni.Transfer(value, transfer);
            return o == null ? null : o.ToString();
        }

        public static Array GetArray(IntPtr array_ptr, JniHandleOwnership transfer, Type element_type)
        {
            if (array_ptr == IntPtr.Zero)
            {
                return null;
            }
            object o = AndroidStandIn.Jni.Lookup(array_ptr);
            AndroidStandIn.Jni.Transfer(array_ptr, transfer);
            Array source = o as Array;
            if (source == null)
            {
                throw new InvalidCastException("The JNI reference " + array_ptr + " is not an array.");
            }
            Type type = element_type ?? source.GetType().GetElementType();
            Array copy = Array.CreateInstance(type, source.Length);
            Array.Copy(source, copy, source.Length);
            return copy;
        }

        public static IntPtr NewArray(char[] array)
        {
            if (array == null)
            {
                return IntPtr.Zero;
            }
            return AndroidStandIn.Jni.NewLocalRef(array.Clone());
        }

        public static void DeleteLocalRef(IntPtr jobject)
        {
            AndroidStandIn.Jni.Release(jobject);
        }

        public static void DeleteGlobalRef(IntPtr jobject)
        {
            AndroidStandIn.Jni.Release(jobject);
        }
    }

    public partial class XAPeerMembers : Java.Interop.JniPeerMembers
    {
        public XAPeerMembers(string jniPeerTypeName, Type managedPeerType) : base(jniPeerTypeName, managedPeerType)
        {
        }

        public XAPeerMembers(string jniPeerTypeName, Type managedPeerType, bool isInterface) : base(jniPeerTypeName, managedPeerType, isInterface)
        {
        }
    }
}
