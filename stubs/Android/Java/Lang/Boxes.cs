// Stands in for Java.Lang.String, Integer, Long, Float, Double and Boolean: the boxed Java values Java.Lang.Object converts to.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Java.Lang
{
    public partial interface ICharSequence : Android.Runtime.IJavaObject, IEnumerable<char>
    {
        char CharAt(int index);

        int Length();

        ICharSequence SubSequenceFormatted(int start, int end);

        string ToString();
    }

    public sealed partial class String : Object, ICharSequence, IComparable
    {
        readonly string value;

        public String()
        {
            value = string.Empty;
        }

        public String(string original)
        {
            value = original ?? string.Empty;
        }

        public String(char[] value)
        {
            this.value = new string(value);
        }

        public char CharAt(int index)
        {
            return value[index];
        }

        public int Length()
        {
            return value.Length;
        }

        public ICharSequence SubSequenceFormatted(int start, int end)
        {
            return new String(value.Substring(start, end - start));
        }

        public int CompareTo(object obj)
        {
            return string.CompareOrdinal(value, obj == null ? null : obj.ToString());
        }

        public IEnumerator<char> GetEnumerator()
        {
            return value.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return value.GetEnumerator();
        }

        public override string ToString()
        {
            return value;
        }

        public override bool Equals(object obj)
        {
            return obj is String s && s.value == value;
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }
    }

    public sealed partial class Boolean : Object
    {
        readonly bool value;

        public Boolean(bool value)
        {
            this.value = value;
        }

        public bool BooleanValue()
        {
            return value;
        }

        public override string ToString()
        {
            return value ? "true" : "false";
        }

        public override bool Equals(object obj)
        {
            return obj is Boolean b && b.value == value;
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }
    }

    public sealed partial class Integer : Object
    {
        readonly int value;

        public Integer(int value)
        {
            this.value = value;
        }

        public static Class Type
        {
            get { return Class.FromType(typeof(int)); }
        }

        public int IntValue()
        {
            return value;
        }

        public override string ToString()
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public override bool Equals(object obj)
        {
            return obj is Integer i && i.value == value;
        }

        public override int GetHashCode()
        {
            return value;
        }
    }

    public sealed partial class Long : Object
    {
        readonly long value;

        public Long(long value)
        {
            this.value = value;
        }

        public long LongValue()
        {
            return value;
        }

        public override string ToString()
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public override bool Equals(object obj)
        {
            return obj is Long l && l.value == value;
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }
    }

    public sealed partial class Float : Object
    {
        readonly float value;

        public Float(float value)
        {
            this.value = value;
        }

        public static Class Type
        {
            get { return Class.FromType(typeof(float)); }
        }

        public float FloatValue()
        {
            return value;
        }

        public override string ToString()
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        public override bool Equals(object obj)
        {
            return obj is Float f && f.value.Equals(value);
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }
    }

    public sealed partial class Double : Object
    {
        readonly double value;

        public Double(double value)
        {
            this.value = value;
        }

        public double DoubleValue()
        {
            return value;
        }

        public override string ToString()
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        public override bool Equals(object obj)
        {
            return obj is Double d && d.value.Equals(value);
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }
    }
}
