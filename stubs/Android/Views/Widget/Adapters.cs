// Stands in for Android.Widget adapters: IAdapter family, BaseAdapter(<T>), ArrayAdapter(<T>), Filter, IFilterable, ISectionIndexer.
using System;
using System.Collections;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Views;
using AndroidStandIn;

namespace Android.Widget
{
    public partial interface IAdapter : IJavaObject
    {
        int Count { get; }

        bool HasStableIds { get; }

        bool IsEmpty { get; }

        int ViewTypeCount { get; }

        Java.Lang.Object GetItem(int position);

        long GetItemId(int position);

        int GetItemViewType(int position);

        View GetView(int position, View convertView, ViewGroup parent);
    }

    public partial interface IListAdapter : IAdapter
    {
        bool AreAllItemsEnabled();

        bool IsEnabled(int position);
    }

    public partial interface ISpinnerAdapter : IAdapter
    {
        View GetDropDownView(int position, View convertView, ViewGroup parent);
    }

    public partial interface IFilterable : IJavaObject
    {
        Filter Filter { get; }
    }

    public partial interface ISectionIndexer : IJavaObject
    {
        int GetPositionForSection(int sectionIndex);

        int GetSectionForPosition(int position);

        Java.Lang.Object[] GetSections();
    }

    /// <summary>The adapter base: NotifyDataSetChanged refreshes the views showing it.</summary>
    public abstract partial class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        protected BaseAdapter()
        {
        }

        protected BaseAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>Raised by NotifyDataSetChanged/Invalidated (the list views showing the adapter listen).</summary>
        internal event Action DataSetChanged;

        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent)
        {
            return GetView(position, convertView, parent);
        }

        public virtual int GetItemViewType(int position)
        {
            return 0;
        }

        public virtual int ViewTypeCount => 1;

        public virtual bool HasStableIds => false;

        public virtual bool IsEmpty => Count == 0;

        public virtual bool AreAllItemsEnabled()
        {
            return true;
        }

        public virtual bool IsEnabled(int position)
        {
            return true;
        }

        public virtual void NotifyDataSetChanged()
        {
            DataSetChanged?.Invoke();
        }

        public virtual void NotifyDataSetInvalidated()
        {
            // Raises the same DataSetChanged event as NotifyDataSetChanged, so listeners cannot
            // tell the two apart, unlike Android, where observers get a separate onInvalidated
            // call.
            DataSetChanged?.Invoke();
        }
    }

    public abstract partial class BaseAdapter<T> : BaseAdapter
    {
        protected BaseAdapter()
        {
        }

        protected BaseAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public abstract T this[int position] { get; }

        public override Java.Lang.Object GetItem(int position)
        {
            return JavaBox.Wrap(this[position]);
        }
    }

    /// <summary>An adapter over a list of items shown as text (item.ToString()) in a text view of a layout.</summary>
    public partial class ArrayAdapter : BaseAdapter, IFilterable
    {
        readonly Context context;
        readonly int resource;
        readonly int fieldId;
        int dropDownResource;
        readonly List<object> objects;
        List<object> originalValues;
        ArrayFilter filter;

        public ArrayAdapter(Context context, int textViewResourceId) : this(context, textViewResourceId, 0, (IList)null)
        {
        }

        public ArrayAdapter(Context context, int resource, int textViewResourceId) : this(context, resource, textViewResourceId, (IList)null)
        {
        }

        public ArrayAdapter(Context context, int textViewResourceId, IList objects) : this(context, textViewResourceId, 0, objects)
        {
        }

        public ArrayAdapter(Context context, int textViewResourceId, Java.Lang.Object[] objects) : this(context, textViewResourceId, 0, (IList)objects)
        {
        }

        public ArrayAdapter(Context context, int resource, int textViewResourceId, IList objects)
        {
            this.context = context;
            this.resource = resource;
            dropDownResource = resource;
            fieldId = textViewResourceId;
            this.objects = new List<object>();
            if (objects != null)
            {
                foreach (object o in objects)
                {
                    this.objects.Add(o);
                }
            }
        }

        protected ArrayAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            objects = new List<object>();
        }

        /// <summary>An adapter over a string array resource.</summary>
        public static ArrayAdapter CreateFromResource(Context context, int textArrayResId, int textViewResId)
        {
            return new ArrayAdapter(context, textViewResId, (IList)Res.GetStringArray(textArrayResId));
        }

        public Context Context => context;

        /// <summary>
        /// Stays as last set, unlike Android's ArrayAdapter, whose notifyDataSetChanged sets it
        /// back to true.
        /// </summary>
        public bool NotifyOnChange { get; set; } = true;

        internal List<object> Objects => objects;

        public override int Count
        {
            get
            {
                lock (objects)
                {
                    return objects.Count;
                }
            }
        }

        internal object RawItem(int position)
        {
            lock (objects)
            {
                return objects[position];
            }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return JavaBox.Wrap(RawItem(position));
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public virtual int GetPosition(Java.Lang.Object item)
        {
            lock (objects)
            {
                for (int i = 0; i < objects.Count; i++)
                {
                    if (Equals(JavaBox.Unwrap(item), objects[i]) || Equals(JavaBox.Wrap(objects[i]), item))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        internal void AddObject(object item)
        {
            lock (objects)
            {
                // While a filter is active (originalValues not null), the item goes into both the
                // shown list and the unfiltered list, unlike Android, which adds only to the
                // unfiltered list until the next filter pass. InsertObject, RemoveObject, AddAll
                // and Clear below do the same to both lists.
                objects.Add(item);
                originalValues?.Add(item);
            }
            if (NotifyOnChange)
            {
                NotifyDataSetChanged();
            }
        }

        internal void InsertObject(object item, int index)
        {
            lock (objects)
            {
                objects.Insert(index, item);
                originalValues?.Insert(Math.Min(index, originalValues.Count), item);
            }
            if (NotifyOnChange)
            {
                NotifyDataSetChanged();
            }
        }

        internal void RemoveObject(object item)
        {
            lock (objects)
            {
                objects.Remove(item);
                originalValues?.Remove(item);
            }
            if (NotifyOnChange)
            {
                NotifyDataSetChanged();
            }
        }

        public virtual void Add(Java.Lang.Object @object)
        {
            AddObject(JavaBox.Unwrap(@object));
        }

        public virtual void AddAll(ICollection collection)
        {
            lock (objects)
            {
                foreach (object o in collection)
                {
                    objects.Add(o);
                    originalValues?.Add(o);
                }
            }
            if (NotifyOnChange)
            {
                NotifyDataSetChanged();
            }
        }

        public virtual void Insert(Java.Lang.Object @object, int index)
        {
            InsertObject(JavaBox.Unwrap(@object), index);
        }

        public virtual void Remove(Java.Lang.Object @object)
        {
            RemoveObject(JavaBox.Unwrap(@object));
        }

        public virtual void Clear()
        {
            lock (objects)
            {
                objects.Clear();
                originalValues?.Clear();
            }
            if (NotifyOnChange)
            {
                NotifyDataSetChanged();
            }
        }

        public virtual void SetDropDownViewResource(int resource)
        {
            dropDownResource = resource;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            return CreateViewFromResource(position, convertView, parent, resource);
        }

        public override View GetDropDownView(int position, View convertView, ViewGroup parent)
        {
            return CreateViewFromResource(position, convertView, parent, dropDownResource);
        }

        View CreateViewFromResource(int position, View convertView, ViewGroup parent, int layout)
        {
            View view = convertView ?? FrameworkLayouts.Inflate(context, layout, parent);
            TextView text;
            if (fieldId == 0)
            {
                text = view as TextView;
                if (text == null)
                {
                    throw new Java.Lang.IllegalStateException("ArrayAdapter requires the resource ID to be a TextView");
                }
            }
            else
            {
                text = view.FindViewById<TextView>(fieldId);
                if (text == null)
                {
                    // Throws IllegalStateException here, unlike Android, which throws a plain
                    // RuntimeException when the text view id is missing from the item layout.
                    throw new Java.Lang.IllegalStateException("Failed to find view with ID " + Res.NameOf(fieldId) + " in item layout");
                }
            }
            object item = RawItem(position);
            if (item is Java.Lang.ICharSequence chars)
            {
                text.TextFormatted = chars;
            }
            else
            {
                // A null item shows the text "null" in this stub, unlike Android, where calling
                // toString on a null item throws.
                text.Text = item?.ToString() ?? "null";
            }
            return view;
        }

        public virtual Filter Filter
        {
            get
            {
                if (filter == null)
                {
                    filter = new ArrayFilter(this);
                }
                return filter;
            }
        }

        /// <summary>Keeps the items whose text starts with (or has a word starting with) the typed prefix.</summary>
        sealed class ArrayFilter : Filter
        {
            readonly ArrayAdapter adapter;

            internal ArrayFilter(ArrayAdapter adapter)
            {
                this.adapter = adapter;
            }

            protected override FilterResults PerformFiltering(Java.Lang.ICharSequence constraint)
            {
                List<object> source;
                lock (adapter.objects)
                {
                    if (adapter.originalValues == null)
                    {
                        adapter.originalValues = new List<object>(adapter.objects);
                    }
                    source = new List<object>(adapter.originalValues);
                }
                var results = new FilterResults();
                string prefix = constraint?.ToString().ToLowerInvariant() ?? "";
                var kept = new List<object>();
                foreach (object o in source)
                {
                    string text = (o?.ToString() ?? "").ToLowerInvariant();
                    if (prefix.Length == 0 || text.StartsWith(prefix, StringComparison.Ordinal) || text.Contains(" " + prefix))
                    {
                        kept.Add(o);
                    }
                }
                results.Values = new JavaBox(kept);
                results.Count = kept.Count;
                return results;
            }

            protected override void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results)
            {
                if (results?.Values is JavaBox box && box.Value is List<object> kept)
                {
                    lock (adapter.objects)
                    {
                        adapter.objects.Clear();
                        adapter.objects.AddRange(kept);
                    }
                }
                // Always calls NotifyDataSetChanged, unlike Android, which calls
                // notifyDataSetInvalidated when the filter keeps no items.
                adapter.NotifyDataSetChanged();
            }
        }
    }

    public partial class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int textViewResourceId) : base(context, textViewResourceId)
        {
        }

        public ArrayAdapter(Context context, int resource, int textViewResourceId) : base(context, resource, textViewResourceId)
        {
        }

        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : base(context, textViewResourceId, 0, ToList(objects))
        {
        }

        public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : base(context, textViewResourceId, 0, ToList(objects))
        {
        }

        public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects) : base(context, resource, textViewResourceId, ToList(objects))
        {
        }

        public ArrayAdapter(Context context, int resource, int textViewResourceId, T[] objects) : base(context, resource, textViewResourceId, ToList(objects))
        {
        }

        protected ArrayAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        static IList ToList(IEnumerable<T> items)
        {
            var list = new List<object>();
            if (items != null)
            {
                foreach (T item in items)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        public new T GetItem(int position)
        {
            return (T)RawItem(position);
        }

        public void Add(T @object)
        {
            AddObject(@object);
        }

        public void AddAll(IEnumerable<T> collection)
        {
            foreach (T item in collection)
            {
                // Adds to Objects without taking its lock and without touching the unfiltered list
                // kept by an active filter, unlike the base AddAll and unlike Android's addAll.
                Objects.Add(item);
            }
            if (NotifyOnChange)
            {
                NotifyDataSetChanged();
            }
        }

        public void Insert(T @object, int index)
        {
            InsertObject(@object, index);
        }

        public void Remove(T @object)
        {
            RemoveObject(@object);
        }

        public int GetPosition(T item)
        {
            lock (Objects)
            {
                return Objects.IndexOf(item);
            }
        }
    }

    /// <summary>Filters an adapter: PerformFiltering runs on a worker, PublishResults on the main looper.</summary>
    public abstract partial class Filter : Java.Lang.Object
    {
        int generation;

        protected Filter()
        {
        }

        protected Filter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public partial class FilterResults : Java.Lang.Object
        {
            public FilterResults()
            {
            }

            public int Count { get; set; }

            public Java.Lang.Object Values { get; set; }
        }

        public interface IFilterListener : IJavaObject
        {
            void OnFilterComplete(int count);
        }

        protected abstract FilterResults PerformFiltering(Java.Lang.ICharSequence constraint);

        protected abstract void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results);

        public virtual Java.Lang.ICharSequence ConvertResultToStringFormatted(Java.Lang.Object resultValue)
        {
            return resultValue == null ? new Java.Lang.String("") : new Java.Lang.String(resultValue.ToString());
        }

        public void InvokeFilter(Java.Lang.ICharSequence constraint)
        {
            InvokeFilter(constraint, null);
        }

        public void InvokeFilter(string constraint)
        {
            InvokeFilter(constraint == null ? null : new Java.Lang.String(constraint), null);
        }

        /// <summary>Filters on a worker thread (the latest request wins), then publishes on the main looper.</summary>
        public void InvokeFilter(Java.Lang.ICharSequence constraint, IFilterListener listener)
        {
            int mine = System.Threading.Interlocked.Increment(ref generation);
            Host.RunWorker("Filter", () =>
            {
                FilterResults results;
                try
                {
                    results = PerformFiltering(constraint);
                }
                catch (Exception e)
                {
                    Host.ReportCrash("Filter.PerformFiltering", e);
                    results = new FilterResults();
                }
                Host.Post(() =>
                {
                    if (mine != generation)
                    {
                        return;
                    }
                    PublishResults(constraint, results);
                    listener?.OnFilterComplete(results?.Count ?? 0);
                });
            });
        }
    }
}

namespace AndroidStandIn
{
    /// <summary>A .NET value carried where Java wants an object (adapter items, filter results).</summary>
    public sealed partial class JavaBox : Java.Lang.Object
    {
        public JavaBox(object value)
        {
            Value = value;
        }

        public object Value { get; }

        /// <summary>The value as a Java object: itself if it is one, a Java string for a string, else a box.</summary>
        public static Java.Lang.Object Wrap(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case Java.Lang.Object o:
                    return o;
                case string s:
                    return new Java.Lang.String(s);
                case int i:
                    return i;
                case long l:
                    return l;
                case bool b:
                    return b;
                case float f:
                    return f;
                case double d:
                    return d;
                default:
                    return new JavaBox(value);
            }
        }

        public static object Unwrap(Java.Lang.Object value)
        {
            switch (value)
            {
                case JavaBox box:
                    return box.Value;
                case Java.Lang.String s:
                    return s.ToString();
                default:
                    return value;
            }
        }

        public override string ToString()
        {
            return Value?.ToString() ?? "null";
        }

        public override bool Equals(object obj)
        {
            return obj is JavaBox other ? Equals(Value, other.Value) : Equals(Value, obj);
        }

        public override int GetHashCode()
        {
            return Value?.GetHashCode() ?? 0;
        }
    }

    /// <summary>The framework's list item layouts (android.R.layout.*), which have no file: built in code.</summary>
    static partial class FrameworkLayouts
    {
        internal static Android.Views.View Inflate(Android.Content.Context context, int layout, Android.Views.ViewGroup parent)
        {
            // Any framework layout id becomes a bare TextView with id Text1, with no padding or
            // style, unlike the real android.R.layout item layouts.
            if ((layout >> 24) == 0x01)
            {
                var text = new Android.Widget.TextView(context);
                text.Id = Android.Resource.Id.Text1;
                return text;
            }
            return Android.Views.LayoutInflater.From(context).Inflate(layout, parent, false);
        }
    }
}
