// Stands in for the Java VM behind JNI: references (handles) to Java strings, arrays and objects, and the Java classes the app's bindings call, carried out in managed code.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using Java.Interop;

namespace AndroidStandIn
{
    /// <summary>An object living on the "Java side" that has no managed peer yet (made by a binding's constructor call).</summary>
    public sealed class JniInstance
    {
        public JniInstance(string className)
        {
            ClassName = className;
        }

        public string ClassName { get; }

        public Dictionary<string, object> Fields { get; } = new Dictionary<string, object>();

        public override string ToString()
        {
            return ClassName.Replace('/', '.') + "@" + GetHashCode().ToString("x");
        }
    }

    /// <summary>A Java class carried out in managed code: its constructors and methods by JNI name and signature.</summary>
    public sealed class JniClass
    {
        public JniClass(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>Static methods keyed "name.(signature)return", as bindings encode them.</summary>
        public Dictionary<string, Func<object[], object>> StaticMethods { get; } = new Dictionary<string, Func<object[], object>>();

        /// <summary>Instance methods keyed as the static ones; the first argument is the instance.</summary>
        public Dictionary<string, Func<object, object[], object>> InstanceMethods { get; } = new Dictionary<string, Func<object, object[], object>>();

        /// <summary>Constructors keyed by signature, e.g. "()V".</summary>
        public Dictionary<string, Func<object[], object>> Constructors { get; } = new Dictionary<string, Func<object[], object>>();
    }

    public static partial class Jni
    {
        static readonly ConcurrentDictionary<IntPtr, object> refs = new ConcurrentDictionary<IntPtr, object>();
        static readonly ConcurrentDictionary<string, IntPtr> classRefs = new ConcurrentDictionary<string, IntPtr>();
        static readonly ConcurrentDictionary<string, Type> peerTypes = new ConcurrentDictionary<string, Type>();
        static readonly ConcurrentDictionary<string, JniClass> classes = new ConcurrentDictionary<string, JniClass>();

        static Jni()
        {
            JavaLibraries.Register();
        }

        /// <summary>The number of live references (strings, arrays, objects) the Java side holds.</summary>
        public static int ReferenceCount
        {
            get { return refs.Count; }
        }

        public static void RegisterClass(JniClass javaClass)
        {
            classes[javaClass.Name] = javaClass;
        }

        public static JniClass GetClass(string name)
        {
            classes.TryGetValue(name, out JniClass c);
            return c;
        }

        public static IntPtr NewLocalRef(object value)
        {
            if (value == null)
            {
                return IntPtr.Zero;
            }
            // A peer that already has a handle gets that same handle back, not a fresh reference
            // as JNI's NewLocalRef gives, so releasing the returned value also drops the peer's
            // own entry.
            if (value is Java.Lang.Object peer && peer.Handle != IntPtr.Zero)
            {
                refs[peer.Handle] = peer;
                return peer.Handle;
            }
            IntPtr handle = Java.Lang.Object.NewHandle();
            refs[handle] = value;
            return handle;
        }

        public static void Bind(IntPtr handle, object peer)
        {
            if (handle != IntPtr.Zero)
            {
                refs[handle] = peer;
            }
        }

        public static object Lookup(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
            {
                return null;
            }
            refs.TryGetValue(handle, out object value);
            return value;
        }

        public static void Release(IntPtr handle)
        {
            if (handle != IntPtr.Zero)
            {
                refs.TryRemove(handle, out _);
            }
        }

        public static void Transfer(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
            if (transfer != Android.Runtime.JniHandleOwnership.DoNotTransfer)
            {
                Release(handle);
            }
        }

        public static IntPtr ClassRef(string className)
        {
            return classRefs.GetOrAdd(className, n =>
            {
                // Each class name keeps one handle for every call, where JNI's FindClass hands out
                // a new local reference each time, and the object behind it is a JniInstance named
                // after the class rather than a java.lang.Class.
                IntPtr h = Java.Lang.Object.NewHandle();
                refs[h] = new JniInstance("java/lang/Class:" + n);
                return h;
            });
        }

        public static void RegisterPeerType(string jniName, Type managedType)
        {
            if (jniName != null && managedType != null)
            {
                peerTypes.TryAdd(jniName, managedType);
            }
        }

        /// <summary>The Java name of a managed type: its [Register] name, else Xamarin's lower-cased namespace form.</summary>
        public static string JavaNameOf(Type type)
        {
            if (type.IsPrimitive)
            {
                if (type == typeof(int)) return "java/lang/Integer";
                if (type == typeof(long)) return "java/lang/Long";
                if (type == typeof(float)) return "java/lang/Float";
                if (type == typeof(double)) return "java/lang/Double";
                if (type == typeof(bool)) return "java/lang/Boolean";
                return type.Name.ToLowerInvariant();
            }
            var register = type.GetCustomAttribute<Android.Runtime.RegisterAttribute>(false);
            if (register != null && !string.IsNullOrEmpty(register.Name))
            {
                return register.Name;
            }
            foreach (object a in type.GetCustomAttributes(false))
            {
                PropertyInfo name = a.GetType().GetProperty("Name");
                if (a.GetType().Name == "JavaNameAttribute" && name != null && name.GetValue(a) is string n && n.Length > 0)
                {
                    return n.Replace('.', '/');
                }
            }
            string ns = type.Namespace == null ? string.Empty : type.Namespace.ToLowerInvariant().Replace('.', '/') + "/";
            return ns + type.Name;
        }

        public static Type FindType(string javaName)
        {
            string key = javaName.Replace('.', '/');
            peerTypes.TryGetValue(key, out Type t);
            return t;
        }

        public static unsafe IntPtr NewObject(string className, string signature, JniArgumentValue* parameters)
        {
            JniClass c = GetClass(className);
            object instance;
            if (c != null && c.Constructors.TryGetValue(signature, out Func<object[], object> ctor))
            {
                instance = ctor(ReadArguments(signature, parameters));
            }
            else
            {
                // An unregistered class or constructor yields a bare placeholder object here,
                // whereas a real JVM fails the lookup with NoClassDefFoundError or
                // NoSuchMethodError.
                instance = new JniInstance(className);
            }
            IntPtr handle = Java.Lang.Object.NewHandle();
            refs[handle] = instance;
            return handle;
        }

        public static unsafe object CallStatic(string className, string encodedMember, JniArgumentValue* parameters)
        {
            JniClass c = GetClass(className);
            if (c == null || !c.StaticMethods.TryGetValue(encodedMember, out Func<object[], object> method))
            {
                // A missing method surfaces as Java.Lang.RuntimeException carrying the error's
                // text, while in Java NoSuchMethodError is an Error and not a RuntimeException, so
                // a handler written for one does not catch the other.
                throw new Java.Lang.RuntimeException("java.lang.NoSuchMethodError: no static method \"" + encodedMember + "\" in class " + className);
            }
            return method(ReadArguments(SignatureOf(encodedMember), parameters));
        }

        public static unsafe object CallInstance(string className, string encodedMember, object self, JniArgumentValue* parameters)
        {
            JniClass c = GetClass(className);
            if (c == null || !c.InstanceMethods.TryGetValue(encodedMember, out Func<object, object[], object> method))
            {
                throw new Java.Lang.RuntimeException("java.lang.NoSuchMethodError: no method \"" + encodedMember + "\" in class " + className);
            }
            return method(self, ReadArguments(SignatureOf(encodedMember), parameters));
        }

        static string SignatureOf(string encodedMember)
        {
            int dot = encodedMember.IndexOf('.');
            return dot < 0 ? encodedMember : encodedMember.Substring(dot + 1);
        }

        /// <summary>Reads the arguments of a JNI call after the parameter types of its signature.</summary>
        static unsafe object[] ReadArguments(string signature, JniArgumentValue* parameters)
        {
            var args = new List<object>();
            int i = signature.IndexOf('(') + 1;
            int n = 0;
            while (i > 0 && i < signature.Length && signature[i] != ')')
            {
                char kind = signature[i];
                int start = i;
                while (signature[i] == '[')
                {
                    i++;
                }
                if (signature[i] == 'L')
                {
                    i = signature.IndexOf(';', i);
                }
                i++;
                JniArgumentValue v = parameters[n++];
                switch (kind)
                {
                    case 'Z': args.Add(v.Z); break;
                    case 'B': args.Add(v.B); break;
                    case 'C': args.Add(v.C); break;
                    case 'S': args.Add(v.S); break;
                    case 'I': args.Add(v.I); break;
                    case 'J': args.Add(v.J); break;
                    case 'F': args.Add(v.F); break;
                    case 'D': args.Add(v.D); break;
                    default: args.Add(Lookup(v.L)); break;
                }
            }
            return args.ToArray();
        }
    }
}
