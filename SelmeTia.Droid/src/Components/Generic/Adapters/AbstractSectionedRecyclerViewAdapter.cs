/*
 * Flattens sections into one RecyclerView list. Each section takes one header position followed by
 * one position per item, and sections keep the order of their first AddToSection. Every position
 * lookup goes through Locate, which walks the sections summing 1 + item count. Subclasses create
 * SectionView or ItemView holders according to GetItemViewType, and the base binds them. Changing
 * sections raises no notify call, so the caller must notify the RecyclerView.
 */
using System.Collections.Generic;
using Android.Support.V7.Widget;
using Android.Views;

namespace SelmeTia.Droid.Components.Generic.Adapters
{
    /// <summary>
    /// A list of sections, each a header (TSection) followed by its items (TItem), in the order they were added.
    /// </summary>
    public abstract class AbstractSectionedRecyclerViewAdapter<TSection, TItem> : RecyclerView.Adapter
    {
        public const int TYPE_SECTION_HEADER = 0;
        public const int TYPE_ITEM = 1;

        private readonly List<TSection> _sections = new List<TSection>();
        /// <summary>
        /// Keyed by section, so equal sections merge into one, and a null section throws in the
        /// dictionary. A section is in both this and _sections or in neither.
        /// </summary>
        private readonly Dictionary<TSection, List<TItem>> _items = new Dictionary<TSection, List<TItem>>();

        public abstract class SectionView : RecyclerView.ViewHolder
        {
            protected SectionView(View itemView) : base(itemView)
            {
            }

            public abstract void OnBind(TSection section);
        }

        public abstract class ItemView : RecyclerView.ViewHolder
        {
            protected ItemView(View itemView) : base(itemView)
            {
            }

            public abstract void OnBind(TItem item);
        }

        public void ClearSections()
        {
            _sections.Clear();
            _items.Clear();
        }

        public void AddToSection(TSection section, TItem item)
        {
            if (!_items.TryGetValue(section, out var items))
            {
                items = new List<TItem>();
                _items[section] = items;
                // A section enters the order only with its first item, so every section has at
                // least one item.
                _sections.Add(section);
            }

            items.Add(item);
        }

        public override int ItemCount
        {
            get
            {
                var count = 0;
                foreach (var section in _sections)
                {
                    // For example, sections of 2 and 3 items give 3 + 4 = 7 positions.
                    count += 1 + _items[section].Count;
                }

                return count;
            }
        }

        public override int GetItemViewType(int position)
        {
            Locate(position, out _, out var index);
            // A position past the end also gets index -1 from Locate and so reports a header.
            return index < 0 ? TYPE_SECTION_HEADER : TYPE_ITEM;
        }

        /// <summary>
        /// The item at the position; the default value for a section header.
        /// </summary>
        public TItem GetItemForPosition(int position)
        {
            // Headers and out-of-range positions give default.
            if (!Locate(position, out var section, out var index) || index < 0)
            {
                return default(TItem);
            }

            return _items[section][index];
        }

        /// <summary>
        /// The section the position belongs to.
        /// </summary>
        public TSection GetSectionForPosition(int position)
        {
            // Out of range gives default(TSection).
            Locate(position, out var section, out _);
            return section;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (!Locate(position, out var section, out var index))
            {
                return;
            }

            // A holder of the wrong class is skipped silently because of the as casts.
            if (index < 0)
            {
                (holder as SectionView)?.OnBind(section);
            }
            else
            {
                (holder as ItemView)?.OnBind(_items[section][index]);
            }
        }

        /// <summary>
        /// Finds the section of a position and the index of the item in it (-1 for the section's header).
        /// </summary>
        private bool Locate(int position, out TSection section, out int index)
        {
            // Trace with A (2 items) and B (3): for position 4, A covers 0–2, so start becomes 3;
            // in B, 4 < 7 and index = 4 - 3 - 1 = 0, the first item of B. Position 3 gives -1, B's
            // header. A false result comes only from a negative position or one past the end.
            var start = 0;
            foreach (var s in _sections)
            {
                var count = _items[s].Count;
                if (position < start + 1 + count)
                {
                    section = s;
                    index = position - start - 1;
                    return position >= start;
                }

                start += 1 + count;
            }

            section = default(TSection);
            index = -1;
            return false;
        }
    }
}
