// Stands in for Java.Lang.Throwable and the Java exceptions the app catches or throws (Exception, RuntimeException, IllegalArgument/IllegalState).
using System;
using Android.Runtime;

namespace Java.Lang
{
    public partial class Throwable : System.Exception, IJavaObject
    {
        IntPtr handle = Object.NewHandle();

        /// <summary>
        /// With no message, Message gives .NET's default text naming the type, while Java's
        /// getMessage gives null.
        /// </summary>
        public Throwable()
        {
        }

        public Throwable(string message) : base(message)
        {
        }

        public Throwable(string message, Throwable cause) : base(message, cause)
        {
        }

        public Throwable(IntPtr javaReference, JniHandleOwnership transfer)
        {
            handle = javaReference;
        }

        public IntPtr Handle
        {
            get { return handle; }
        }

        public Throwable Cause
        {
            get { return InnerException as Throwable; }
        }

        public string LocalizedMessage
        {
            get { return Message; }
        }

        public void PrintStackTrace()
        {
            Console.Error.WriteLine(ToString());
        }

        public void Dispose()
        {
            // Only the handle is cleared: no Java reference is released and there is no virtual
            // Dispose(bool), unlike Xamarin's Throwable.
            handle = IntPtr.Zero;
        }
    }

    public partial class Exception : Throwable
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }

        public Exception(string message, Throwable cause) : base(message, cause)
        {
        }

        public Exception(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public partial class RuntimeException : Exception
    {
        public RuntimeException()
        {
        }

        public RuntimeException(string message) : base(message)
        {
        }

        public RuntimeException(string message, Throwable cause) : base(message, cause)
        {
        }

        public RuntimeException(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public partial class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException()
        {
        }

        public IllegalArgumentException(string message) : base(message)
        {
        }

        public IllegalArgumentException(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public partial class IllegalStateException : RuntimeException
    {
        public IllegalStateException()
        {
        }

        public IllegalStateException(string message) : base(message)
        {
        }

        public IllegalStateException(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public partial class UnsupportedOperationException : RuntimeException
    {
        public UnsupportedOperationException()
        {
        }

        public UnsupportedOperationException(string message) : base(message)
        {
        }

        public UnsupportedOperationException(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}
