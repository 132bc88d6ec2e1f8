// Stands in for the Java class name a view class is registered under (used by the stand-in's LayoutInflater).
using System;

namespace AndroidStandIn
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed partial class JavaNameAttribute : Attribute
    {
        public JavaNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
