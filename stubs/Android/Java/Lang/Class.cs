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
    }
}
