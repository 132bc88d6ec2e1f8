// Stands in for Java.Lang.Class: a Java class object, here carrying the managed type it names.
using System;
using System.Collections.Concurrent;

namespace Java.Lang
{
    public sealed partial class Class : Object
    {
        static readonly ConcurrentDictionary<Type, Class> classes = new ConcurrentDictionary<Type, Class>();

        readonly Type type;

        Class(Type type)
        {
            this.type = type;
        }

        public static Class FromType(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }
            return classes.GetOrAdd(type, t => new Class(t));
        }

        /// <summary>The managed type this class stands for (read by the stand-in's runtime).</summary>
        public Type Type
        {
            get { return type; }
        }

        public string Name
        {
            get { return AndroidStandIn.Jni.JavaNameOf(type).Replace('/', '.'); }
        }

        public string SimpleName
        {
            get { return type.Name; }
        }

        public string CanonicalName
        {
            get { return Name; }
        }

        public bool IsAssignableFrom(Class c)
        {
            // A null class gives false in this stub, while Java's isAssignableFrom throws a
            // NullPointerException.
            return c != null && type.IsAssignableFrom(c.type);
        }

        public bool IsInstance(Object o)
        {
            return o != null && type.IsInstanceOfType(o);
        }

        public override string ToString()
        {
            return (type.IsInterface ? "interface " : "class ") + Name;
        }

        // A field of the class by its name; the stand-in's classes have their managed fields.
        public Java.Lang.Reflect.Field GetDeclaredField(string name)
        {
            var field = type.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
            if (field == null)
            {
                throw new NoSuchFieldException(name);
            }
            return new Java.Lang.Reflect.Field(field);
        }
    }

    public partial class IllegalAccessException : Exception
    {
        public IllegalAccessException(string message) : base(message)
        {
        }
    }

    public partial class NoSuchFieldException : Exception
    {
        public NoSuchFieldException(string message) : base(message)
        {
        }
    }
}

namespace Java.Lang.Reflect
{
    public partial class Field : Java.Lang.Object
    {
        readonly System.Reflection.FieldInfo field;

        internal Field(System.Reflection.FieldInfo field)
        {
            this.field = field;
        }

        public bool Accessible { get; set; }

        public void SetBoolean(Java.Lang.Object obj, bool value)
        {
            if (!Accessible && !field.IsPublic)
            {
                throw new IllegalAccessException(field.Name);
            }
            field.SetValue(obj, value);
        }
    }
}

namespace Java.Lang
{
    // A Java object array behind a Java.Lang.Object, as a managed array converted to one.
    internal sealed partial class ObjectArray : Object
    {
        internal ObjectArray(Object[] items)
        {
            Items = items;
        }

        internal Object[] Items { get; }
    }
}
