// Stands in for Java.Interop (JniPeerMembers, JniType, JniObjectReference, JniArgumentValue): how generated bindings call the Java side.
using System;
using System.Runtime.InteropServices;

namespace Java.Interop
{
    public partial struct JniObjectReference
    {
        readonly IntPtr handle;

        public JniObjectReference(IntPtr handle)
        {
            this.handle = handle;
        }

        public IntPtr Handle
        {
            get { return handle; }
        }

        public bool IsValid
        {
            get { return handle != IntPtr.Zero; }
        }

        public override string ToString()
        {
            return "JniObjectReference(0x" + handle.ToString("x") + ")";
        }
    }

    [StructLayout(LayoutKind.Explicit)]
    public partial struct JniArgumentValue
    {
        [FieldOffset(0)] bool z;
        [FieldOffset(0)] sbyte b;
        [FieldOffset(0)] char c;
        [FieldOffset(0)] short s;
        [FieldOffset(0)] int i;
        [FieldOffset(0)] long j;
        [FieldOffset(0)] float f;
        [FieldOffset(0)] double d;
        [FieldOffset(0)] IntPtr l;

        public JniArgumentValue(bool value) : this()
        {
            z = value;
        }

        public JniArgumentValue(sbyte value) : this()
        {
            b = value;
        }

        public JniArgumentValue(char value) : this()
        {
            c = value;
        }

        public JniArgumentValue(short value) : this()
        {
            s = value;
        }

        public JniArgumentValue(int value) : this()
        {
            i = value;
        }

        public JniArgumentValue(long value) : this()
        {
            j = value;
        }

        public JniArgumentValue(float value) : this()
        {
            f = value;
        }

        public JniArgumentValue(double value) : this()
        {
            d = value;
        }

        public JniArgumentValue(IntPtr value) : this()
        {
            l = value;
        }

        public JniArgumentValue(JniObjectReference value) : this()
        {
            l = value.Handle;
        }

        internal bool Z { get { return z; } }
        internal sbyte B { get { return b; } }
        internal char C { get { return c; } }
        internal short S { get { return s; } }
        internal int I { get { return i; } }
        internal long J { get { return j; } }
        internal float F { get { return f; } }
        internal double D { get { return d; } }
        internal IntPtr L { get { return l; } }
    }

    public sealed partial class JniType
    {
        readonly string name;
        readonly JniObjectReference peerReference;

        public JniType(string classname)
        {
            name = classname;
            peerReference = new JniObjectReference(AndroidStandIn.Jni.ClassRef(classname));
        }

        public string Name
        {
            get { return name; }
        }

        public JniObjectReference PeerReference
        {
            get { return peerReference; }
        }
    }

    public partial class JniPeerMembers
    {
        readonly string jniPeerTypeName;
        readonly Type managedPeerType;
        JniType jniPeerType;

        public JniPeerMembers(string jniPeerTypeName, Type managedPeerType) : this(jniPeerTypeName, managedPeerType, false)
        {
        }

        public JniPeerMembers(string jniPeerTypeName, Type managedPeerType, bool isInterface)
        {
            this.jniPeerTypeName = jniPeerTypeName;
            this.managedPeerType = managedPeerType;
            IsInterface = isInterface;
            InstanceMethods = new JniInstanceMethods(this);
            StaticMethods = new JniStaticMethods(this);
            AndroidStandIn.Jni.RegisterPeerType(jniPeerTypeName, managedPeerType);
        }

        public string JniPeerTypeName
        {
            get { return jniPeerTypeName; }
        }

        public JniType JniPeerType
        {
            get { return jniPeerType ?? (jniPeerType = new JniType(jniPeerTypeName)); }
        }

        public Type ManagedPeerType
        {
            get { return managedPeerType; }
        }

        public bool IsInterface { get; }

        public JniInstanceMethods InstanceMethods { get; }

        public JniStaticMethods StaticMethods { get; }
    }

    public sealed partial class JniInstanceMethods
    {
        readonly JniPeerMembers members;

        internal JniInstanceMethods(JniPeerMembers members)
        {
            this.members = members;
        }

        public unsafe JniObjectReference StartCreateInstance(string constructorSignature, Type declaringType, JniArgumentValue* parameters)
        {
            // declaringType is ignored, because this stub always creates the Java object at once
            // through the named constructor. FinishCreateInstance then only links the handle to
            // self. Java.Interop instead allocates the object without a constructor when a managed
            // subclass is built, and runs the constructor in FinishCreateInstance.
            IntPtr handle = AndroidStandIn.Jni.NewObject(members.JniPeerTypeName, constructorSignature, parameters);
            return new JniObjectReference(handle);
        }

        public unsafe void FinishCreateInstance(string constructorSignature, Java.Lang.Object self, JniArgumentValue* parameters)
        {
            if (self != null && self.Handle != IntPtr.Zero)
            {
                AndroidStandIn.Jni.Bind(self.Handle, self);
            }
        }

        public unsafe JniObjectReference InvokeVirtualObjectMethod(string encodedMember, Java.Lang.Object self, JniArgumentValue* parameters)
        {
            object result = AndroidStandIn.Jni.CallInstance(members.JniPeerTypeName, encodedMember, self, parameters);
            return new JniObjectReference(AndroidStandIn.Jni.NewLocalRef(result));
        }
    }

    public sealed partial class JniStaticMethods
    {
        readonly JniPeerMembers members;

        internal JniStaticMethods(JniPeerMembers members)
        {
            this.members = members;
        }

        public unsafe JniObjectReference InvokeObjectMethod(string encodedMember, JniArgumentValue* parameters)
        {
            object result = AndroidStandIn.Jni.CallStatic(members.JniPeerTypeName, encodedMember, parameters);
            return new JniObjectReference(AndroidStandIn.Jni.NewLocalRef(result));
        }

        public unsafe int InvokeInt32Method(string encodedMember, JniArgumentValue* parameters)
        {
            return (int)AndroidStandIn.Jni.CallStatic(members.JniPeerTypeName, encodedMember, parameters);
        }

        public unsafe bool InvokeBooleanMethod(string encodedMember, JniArgumentValue* parameters)
        {
            return (bool)AndroidStandIn.Jni.CallStatic(members.JniPeerTypeName, encodedMember, parameters);
        }

        public unsafe void InvokeVoidMethod(string encodedMember, JniArgumentValue* parameters)
        {
            AndroidStandIn.Jni.CallStatic(members.JniPeerTypeName, encodedMember, parameters);
        }
    }
}
