/*
 * Backs a pharmacy suggestion list with two lists: the full list and the filtered list that is
 * shown. Count, the indexer and GetView all read the filtered list. The nested filter matches the
 * full list against typed text on a worker thread and keeps the matches in pendingItems. It hands
 * them to the adapter when results are published. UpdateList replaces both lists at once, so new
 * data also clears any earlier filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using SelmeTia.Api;
using SelmeTia.Droid.Helpers;

namespace SelmeTia.Droid.Components.Pharmacy.Adapters
{
    [Activity(Label = "PharmacyAdapter")]
    public class PharmacyAdapter : BaseAdapter<Api.Pharmacy>, IFilterable
    {
        /// <summary>
        /// Full, unfiltered list; every search runs against this one.
        /// </summary>
        private List<Api.Pharmacy> _model;
        /// <summary>
        /// Subset currently displayed. It starts as the same list reference as _model and is
        /// replaced by the filter.
        /// </summary>
        private List<Api.Pharmacy> _filterItems;
        private Activity _activity;

        /// <summary>
        /// Cached per row in View.Tag so reused rows skip FindViewById. Selected records which of
        /// the two layouts the row was inflated from.
        /// </summary>
        private class PharmacyHolder : Java.Lang.Object
        {
            public TextView TxtName { get; set; }
            public TextView TxtCity { get; set; }
            public bool Selected { get; set; }
        }

        private Filter filter;

        public PharmacyAdapter(List<Api.Pharmacy> model, Activity activity)
        {
            _model = model;
            _filterItems = model;
            _activity = activity;
            // One filter instance per adapter, because it keeps pendingItems between its filtering
            // and publishing calls.
            filter = new SuggestionsFilter(this);
        }

        public void UpdateList(List<Api.Pharmacy> model)
        {
            // The list swap and NotifyDataSetChanged are posted to the UI thread, so this can be
            // called from background callbacks.
            _activity.RunOnUiThread(() => {
                _model = model;
                _filterItems = model;
                NotifyDataSetChanged();
            });     
        }

        public void NotifyDataSetChangedOnUIThread()
        {
            _activity.RunOnUiThread(() => NotifyDataSetChanged());
        }

        // Total items in the suggestion list
        public override int Count
        {
            get
            {
                return _filterItems.Count;
            }
        }

        /// <summary>
        /// Ids are positions in the filtered list, so the same id points to a different pharmacy
        /// after the filter changes.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public Api.Pharmacy GetItemById(int position)
        {
            return this[position];
        }

        public override Api.Pharmacy this[int index]
        {
            get
            {
                // An out-of-range index is reported and logged, then yields null instead of
                // throwing; any other exception is only logged. GetView copes with null by showing
                // empty texts.
                try
                {
                    return _filterItems[index];
                }
                catch (Exception e)
                {
                    if(e is ArgumentOutOfRangeException || e is IndexOutOfRangeException)
                    {
                        CrashReporting.Instance.Report(_activity, e);
                    }

                    Logger.Log(e);
                }

                return null;
            }
        }

        public override Android.Views.View GetView(int position, Android.Views.View convertView, ViewGroup parent)
        {
            Android.Views.View row = convertView;
            var item = this[position];
            // Rows whose name contains the fixed text checked here get the highlighted layout; a
            // null item counts as not selected.
            bool selected = item != null && item.Name.Contains("SelmeTia");

            // Check if convert view is null and if it is set the inflate the default layout in there.
            if (row == null || ((PharmacyHolder)row.Tag).Selected != selected)
            {
                // A recycled row is reused only if it came from the layout needed now. For
                // example, a highlighted row handed back for a plain item is dropped and a plain
                // row is inflated.
                row = _activity.LayoutInflater.Inflate(selected ? Resource.Layout.pharmacy_dialog_list_item_selected : Resource.Layout.pharmacy_dialog_list_item, null);

                // Create new holder class
                PharmacyHolder holder = new PharmacyHolder()
                {
                    TxtName = row.FindViewById<TextView>(Resource.Id.txtPharmacyName),
                    TxtCity = row.FindViewById<TextView>(Resource.Id.txtPharmacyCity),
                    Selected = selected,
                };

                // Store the holder
                row.Tag = holder;
            }

            // Retrieve the holder from the tag we retrieved/stored earlier
            var itemHolder = (PharmacyHolder)row.Tag;

            // Assign values
            itemHolder.TxtName.Text = item != null ? item.Name : "";
            itemHolder.TxtCity.Text = item != null ? item.City : "";

            return row;
        }

        
        /// <summary>
        /// The IFilterable entry point returns the same SuggestionsFilter every time.
        /// </summary>
        public Filter Filter
        {
            get
            {
                return filter;
            }
        }

        private class SuggestionsFilter : Filter
        {
            PharmacyAdapter adapter;
            List<Api.Pharmacy> pendingItems;

            public SuggestionsFilter(PharmacyAdapter adapter)
            {
                this.adapter = adapter;
            }

            /// <summary>
            /// Runs off the UI thread. A null constraint returns empty results and leaves
            /// pendingItems as it was, so the next publish keeps the previous filtered list.
            /// </summary>
            protected override FilterResults PerformFiltering(Java.Lang.ICharSequence constraint)
            {
                FilterResults returnObj = new FilterResults();
                if (constraint != null)
                {
                    string searchFor = constraint.ToString();
                    searchFor = searchFor != null ? searchFor.Trim().ToLower() : string.Empty;

                    Logger.Log("searchFor:" + searchFor);

                    var foundItems = new List<Api.Pharmacy>();

                    // Matching is case-insensitive: the name may contain the text anywhere, but
                    // the city must start with it. For input " ams", trimmed to "ams", a pharmacy
                    // named "Samsa" matches by name and one in "Amsterdam" matches by city.
                    var foundResults = adapter._model.Where(i => i.Name.ToLower().Contains(searchFor) || i.City.ToLower().StartsWith(searchFor));
                    if (foundResults != null)
                    {
                        foreach (var s in foundResults)
                        {
                            foundItems.Add(s);
                        }
                    }

                    pendingItems = foundItems;

                    Logger.Log("resultCount:" + foundItems.Count);

                    // Values holds only names, while the adapter takes the full pharmacy objects
                    // from pendingItems.
                    var showingItems = new Java.Lang.Object[foundItems.Count];
                    if (foundItems != null)
                    {
                        int index = 0;
                        foreach (var item in foundItems)
                        {
                            showingItems[index] = new Java.Lang.String(item.Name);
                            index++;
                        }
                    }
                    returnObj.Values = showingItems;
                    returnObj.Count = foundItems.Count;
                }

                return returnObj;
            }

            /// <summary>
            /// Runs on the UI thread after PerformFiltering. If pendingItems is still null because
            /// no filtering has completed, the current list stays and is only refreshed.
            /// </summary>
            protected override void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results)
            {
                if (pendingItems != null)
                {
                    adapter._filterItems = pendingItems;
                }
                adapter.NotifyDataSetChangedOnUIThread();
            }
        }
    }
}
