/*
 * Turns a list of sections into the flat positions a RecyclerView uses, with one header row before
 * each section's items. Reading ItemCount rebuilds mHeaderLocationMap, which maps each header's
 * flat position to its section index. IsHeader, view types, binding and the span lookup all
 * resolve positions through that map, so ItemCount must have been read since the data last
 * changed. Subclasses supply section sizes and bind headers and items by section and relative
 * position. setLayoutManager installs a span lookup that gives headers the whole row and each item
 * one span.
 */
using Android.Support.V7.Widget;
using Android.Views;
using System.Collections.Generic;
using System.Linq;

namespace SelmeTia.Droid.Components.More.Modules.NEF
{
    public abstract class SectionedRecyclerViewAdapter<T> : RecyclerView.Adapter where T : RecyclerView.ViewHolder {
        /// <summary>
        /// Header and item view types returned by the base; GetItemViewType(section, …) may be
        /// overridden to return others.
        /// </summary>
        public const int VIEW_TYPE_HEADER = -2;
        public const int VIEW_TYPE_ITEM = -1;

        /// <summary>
        /// Keys are flat header positions and values are section indexes. The position lookups walk
        /// the keys in enumeration order and rely on it being ascending, the order in which
        /// ItemCount adds them.
        /// </summary>
        private Dictionary<int, int> mHeaderLocationMap;
        private GridLayoutManager mLayoutManager;
        /// <summary>
        /// False by default, so a section with no items gets no header and takes up no positions.
        /// </summary>
        private bool mShowHeadersForEmptySections;

        public SectionedRecyclerViewAdapter() {
            mHeaderLocationMap = new Dictionary<int, int>();
        }

        public abstract int GetSectionCount();
        public abstract int GetItemCount(int section);

        public abstract void OnBindHeaderViewHolder(T holder, int section);
        public abstract void
        OnBindViewHolder(T holder, int section, int relativePosition, int absolutePosition);

        public bool IsHeader(int position) {
            return mHeaderLocationMap.Keys.Contains(position);
        }

        public void shouldShowHeadersForEmptySections(bool show) {
            mShowHeadersForEmptySections = show;
        }

        /// <summary>
        /// The span lookup is given this same map object, so later rebuilds by ItemCount are
        /// visible to it; passing null installs nothing.
        /// </summary>
        public void
        setLayoutManager(GridLayoutManager lm)
        {
            mLayoutManager = lm;
            if (lm == null)
            {
                return;
            }
            lm.SetSpanSizeLookup(new SpanSizeLookUp(mHeaderLocationMap, mLayoutManager));
        }

        /// <summary>
        /// Every item takes one span, so a grid with seven spans shows seven cells per row.
        /// </summary>
        public static int GetRowSpan(int fullSpanSize, int section, int relativePosition,
            int absolutePosition) {
            return 1;
        }

        /// <summary>
        /// Static, so one lock is shared by every adapter instance and by SpanSizeLookUp.
        /// </summary>
        static object syncLock = new object();

        /// <summary>
        /// Finds the last header before the position. With sections of 35 and 42 items, headers sit
        /// at 0 and 36, and position 40 returns section 1, relative position 40 - 36 - 1 = 3.
        /// Callers must exclude header positions first: for position 0 the loop leaves -1, which is
        /// not a key.
        /// </summary>
        protected int[] GetSectionIndexAndRelativePosition(int itemPosition) {
            int sectionIndex = -1;

            lock (syncLock) {
                foreach (int position in mHeaderLocationMap.Keys) {
                    if (itemPosition <= position) {
                        break;
                    }
                    sectionIndex = position;
                }
                return new int[2] { mHeaderLocationMap[sectionIndex], itemPosition - sectionIndex - 1 };
            }
        }

        /// <summary>
        /// Rebuilding the map here is a side effect every position lookup depends on. Each shown
        /// section adds its items plus one for its header, so sections of 35 and 42 items give 79.
        /// </summary>
        public override int ItemCount {
            get {
                int itemCount = 0;
                mHeaderLocationMap.Clear();
                for (int sectionIndex = 0; sectionIndex < GetSectionCount(); sectionIndex++) {
                    int sectionItemCount = GetItemCount(sectionIndex);
                    if (mShowHeadersForEmptySections || sectionItemCount > 0) {
                        mHeaderLocationMap.Add(itemCount, sectionIndex);
                        itemCount += sectionItemCount + 1;
                    }
                }
                return itemCount;
            }
        }

        public override int GetItemViewType(int position) {
            if (IsHeader(position)) {
                return GetHeaderViewType(mHeaderLocationMap[position]);
            }

            int[] sectionAndRelativeSectionPosition = GetSectionIndexAndRelativePosition(position);

            // The absolute position counts items only, by removing the section + 1 headers before
            // it: position 40 in section 1 gives 38. This holds only when no empty section was
            // skipped.
            return GetItemViewType(sectionAndRelativeSectionPosition[0],
                sectionAndRelativeSectionPosition[1],
                position - (sectionAndRelativeSectionPosition[0] + 1));
        }

        /// <summary>
        /// The section index is ignored; every header uses the same view type.
        /// </summary>
        public int GetHeaderViewType(int section) {
            return VIEW_TYPE_HEADER;
        }

        /// <summary>
        /// Override to give cells within a section their own view types.
        /// </summary>
        public virtual int GetItemViewType(int section, int relativePosition, int absolutePosition) {
            return VIEW_TYPE_ITEM;
        }

        /// <summary>
        /// When the item view has GridLayoutManager params, new staggered params (full width, wrap
        /// height) are created; existing staggered params are reused. FullSpan is then set for
        /// headers and cleared for items before the params are written back.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position) {
            StaggeredGridLayoutManager.LayoutParams layoutParams = null;
            if (holder.ItemView.LayoutParameters is GridLayoutManager.LayoutParams) {
                layoutParams = new StaggeredGridLayoutManager.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            } else if (holder.ItemView.LayoutParameters is StaggeredGridLayoutManager.LayoutParams) {
                layoutParams = (StaggeredGridLayoutManager.LayoutParams)holder.ItemView.LayoutParameters;
            }

            if (IsHeader(position)) {
                if (layoutParams != null) layoutParams.FullSpan = true;
                OnBindHeaderViewHolder((T)holder, mHeaderLocationMap[position]);
            } else {
                if (layoutParams != null) layoutParams.FullSpan = false;

                int[] sectionAndRelativeSectionPosition = GetSectionIndexAndRelativePosition(position);
                int absolutePosition = position - (sectionAndRelativeSectionPosition[0] + 1);
                OnBindViewHolder(
                    (T)holder, sectionAndRelativeSectionPosition[0], sectionAndRelativeSectionPosition[1],
                    absolutePosition);
            }

            if (layoutParams != null) {
                holder.ItemView.LayoutParameters = layoutParams;
            }
        }

        /// <summary>
        /// Keeps references to the adapter's header map and the layout manager, so span sizes
        /// follow each rebuild of the map.
        /// </summary>
        internal class SpanSizeLookUp : GridLayoutManager.SpanSizeLookup {
            private Dictionary<int, int> _mHeaderLocationMap;
            private GridLayoutManager _mLayoutManager;

            public SpanSizeLookUp(Dictionary<int, int> mHeaderLocationMap, GridLayoutManager mLayoutManager) {
                _mHeaderLocationMap = mHeaderLocationMap;
                _mLayoutManager = mLayoutManager;
            }

            private bool IsHeader(int position) {
                return _mHeaderLocationMap.Keys.Contains(position);
            }

            /// <summary>
            /// Headers take the layout manager's full span count; items take the span GetRowSpan
            /// gives them.
            /// </summary>
            public override int GetSpanSize(int position) {
                if (IsHeader(position)) {
                    return _mLayoutManager.SpanCount;
                }

                int[] sectionAndRelativeSectionPosition = GetSectionIndexAndRelativePosition(position);
                int absolutePosition = position - (sectionAndRelativeSectionPosition[0] + 1);
                return GetRowSpan(_mLayoutManager.SpanCount, sectionAndRelativeSectionPosition[0],
                    sectionAndRelativeSectionPosition[1], absolutePosition);
            }

            /// <summary>
            /// Same walk as the outer adapter's method, under the same static lock, since this
            /// nested class cannot reach the adapter instance.
            /// </summary>
            private int[] GetSectionIndexAndRelativePosition(int itemPosition) {
                lock (syncLock) {
                    int sectionIndex = -1;
                    foreach (int position in _mHeaderLocationMap.Keys) {
                        if (itemPosition <= position) break;
                        sectionIndex = position;
                    }

                    return new int[2] { _mHeaderLocationMap[sectionIndex], itemPosition - sectionIndex - 1 };
                }
            }
        }
    }
}
