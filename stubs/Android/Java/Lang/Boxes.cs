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
            // A null array gives an empty string here, while Java's String(char[]) throws a
            // NullPointerException.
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
            // A null argument sorts after this string instead of throwing, as Java's compareTo
            // does.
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

    public sealed partial class Boolean : AndroidStandIn.JavaBox<bool>
    {
        public Boolean(bool value) : base(value)
        {
        }

        public bool BooleanValue() => value;

        public override string ToString() => value ? "true" : "false";
    }

    public sealed partial class Integer : AndroidStandIn.JavaBox<int>
    {
        public Integer(int value) : base(value)
        {
        }

        public static Class Type => Class.FromType(typeof(int));

        public int IntValue() => value;
    }

    public sealed partial class Long : AndroidStandIn.JavaBox<long>
    {
        public Long(long value) : base(value)
        {
        }

        public long LongValue() => value;
    }

    public sealed partial class Float : AndroidStandIn.JavaBox<float>
    {
        public Float(float value) : base(value)
        {
        }

        public static Class Type => Class.FromType(typeof(float));

        public float FloatValue() => value;
    }

    public sealed partial class Double : AndroidStandIn.JavaBox<double>
    {
        public Double(double value) : base(value)
        {
        }

        public double DoubleValue() => value;
    }
}

namespace AndroidStandIn
{
    /// <summary>What Java's boxed numbers and Boolean share: the value, equal when of the same type and value, Java's text of it.</summary>
    public abstract partial class JavaBox<T> : Java.Lang.Object where T : IEquatable<T>
    {
        internal readonly T value;

        internal JavaBox(T value)
        {
            this.value = value;
        }

        /// <summary>
        /// Floating values print without a trailing ".0", so 1.0 gives "1", while Java's toString
        /// gives "1.0".
        /// </summary>
        public override string ToString() => Convert.ToString(value, CultureInfo.InvariantCulture);

        public override bool Equals(object obj) => obj is JavaBox<T> box && box.GetType() == GetType() && box.value.Equals(value);

        public override int GetHashCode() => value.GetHashCode();
    }
}
