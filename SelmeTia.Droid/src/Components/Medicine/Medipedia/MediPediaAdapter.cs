/*
 * Adapts grouped medicine data to a list with fast-scroll sections in two modes. Without a filter
 * each row is a group of medicines whose key is shown as the title. After Filter each row is a
 * group of products sharing a title, shown as medicine name plus a grey brand and, for a single
 * branded product, a form and strength subtitle. Count, GetItemById, GetView and the section
 * lookups switch on whether FilteredMedicineList is set. ClearFilter returns to the unfiltered
 * groups, and both calls notify the list.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Medicine.Adapters;
using SelmeTia.Droid.Helpers;
using SelmeTia.Models.MedicineDB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelmeTia.Droid.Components.Medicine.Medipedia
{
    public class MediPediaAdapter : BaseAdapter, ISectionIndexer
    {
        /// <summary>
        /// The unfiltered groups given to the constructor; section tables are built from their
        /// keys.
        /// </summary>
        public List<IGrouping<string, Models.MedicineDB.Medicine>> GroupedMedicineList;
        /// <summary>
        /// Non-null only while a filter is active; null means unfiltered mode.
        /// </summary>
        private List<IGrouping<string, Product>> FilteredMedicineList;
        /// <summary>
        /// A second grouping of the filter input by medicine name, rebuilt by each Filter call;
        /// rows are not drawn from it.
        /// </summary>
        public List<IGrouping<string, Product>> GroupedMedicineListFiltered;

        private Activity _actvitiy;

        private Java.Lang.Object[] sectionHeaders;
        private Dictionary<int, int> positionForSectionMap;
        private Dictionary<int, int> sectionForPositionMap;

        private Java.Lang.Object[] filteredSectionHeaders;
        private Dictionary<int, int> filteredPositionForSectionMap;
        private Dictionary<int, int> filteredSectionForPositionMap;

        public MediPediaAdapter(List<IGrouping<string, Models.MedicineDB.Medicine>> model, Activity actvitiy)
        {
            // Counts groups, not individual medicines, and is not changed by filtering.
            MedicineCount = model.Count;
            GroupedMedicineList = model;
            _actvitiy = actvitiy;

            // Headers and both lookup maps come from the group keys in list order.
            var sections = GroupedMedicineList.Select(g => g.Key).ToList();

            sectionHeaders = SectionIndexerBuilder.BuildSectionHeaders(sections);
            positionForSectionMap = SectionIndexerBuilder.BuildPositionForSectionMap(sections);
            sectionForPositionMap = SectionIndexerBuilder.BuildSectionForPositionMap(sections);
        }

        public override int Count
        {
            get
            {
                if (FilteredMedicineList != null)
                {
                    return FilteredMedicineList.Count;
                }
                return GroupedMedicineList.Count;
            }
        }

        public int MedicineCount { get; private set; }

        public override long GetItemId(int position)
        {
            return position;
        }

        public IGrouping<string, object> GetItemById (int position)
        {
            if (FilteredMedicineList != null)
            {
                return FilteredMedicineList[position];
            }

            return GroupedMedicineList[position];
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            // The group is read in the current mode, so a row index means something different once
            // a filter is active.
            var items = GetItemById(position);

            // New rows get a holder cached in Tag, so recycled rows skip the FindViewById calls.
            if (view == null)
            {
                view = _actvitiy.LayoutInflater.Inflate(Resource.Layout.medipedia_list_example_item, null);
                var holder = new MedicijnViewHolder { TxtTitle = view.FindViewById<TextView>(Resource.Id.txtTitle), TxtSubTitle = view.FindViewById<TextView>(Resource.Id.txtSubTitle) };
                view.Tag = holder;
            }

            var viewHolder = view.Tag as MedicijnViewHolder;
            var txtTitle = "";
            var spannableString = new SpannableString("");
            var grayColor = new Color(Android.Support.V4.Content.ContextCompat.GetColor(view.Context, Resource.Color.text_desc));

            // A product row is titled "name - brand". The grey span starts at name length plus 2,
            // which is the second space of the separator: for "Aspirin - Bayer", name length 7
            // gives start 9, so " Bayer" turns grey and the dash keeps the normal colour. Without
            // a brand the title equals the name and no span is set.
            if (items.First() is Product)
            {
                var medicijn = items.First() as Product;
                if (medicijn != null)
                {
                    txtTitle = medicijn.Medicine.Name;
                    
                    if (!medicijn.Brand.IsNullOrWhiteSpace())
                    {
                        txtTitle = txtTitle + " - " + medicijn.Brand;
                    }

                    spannableString = new SpannableString(txtTitle);

                    if (txtTitle.Length > medicijn.Medicine.Name.Length + 2)
                    {
                        spannableString.SetSpan(new ForegroundColorSpan(grayColor), medicijn.Medicine.Name.Length + 2, txtTitle.Length, SpanTypes.InclusiveExclusive);
                    }
                }
            }

            // Medicine groups show their key instead of an item field.
            if (items.ElementAt(0) is Models.MedicineDB.Medicine)
            {
                txtTitle = items.Key;
                spannableString = new SpannableString(txtTitle);
            }

            viewHolder.TxtTitle.TextFormatted = spannableString;
            
            // Shows the subtitle only for a group of exactly one product with a non-blank brand,
            // and hides it otherwise, so a recycled row never keeps an old subtitle.
            if (items.Count() == 1 && items.First() is Product && !(items.First() as Product).Brand.IsNullOrWhiteSpace())
            {
                viewHolder.TxtSubTitle.Visibility = ViewStates.Visible;
                var medicijn = items.First() as Product;
                viewHolder.TxtSubTitle.Text = medicijn.Medicine.Form + " " + medicijn.Medicine.Strength;
            }
            else
            {
                viewHolder.TxtSubTitle.Visibility = ViewStates.Gone;
            }

            return view;
        }

        public void Filter (List<Product> filtermodel)
        {
            // Groups by product title and orders the groups by the brand of each group's first
            // product, then by medicine name. Products with no brand come first among groups with
            // equal brand and name; the later keys only break ties.
            FilteredMedicineList = filtermodel.GroupBy (p => p.Title).OrderBy(p => p.First().Brand).ThenBy(p => p.First().Medicine.Name).ThenByDescending (p => p.First().Brand.IsNullOrEmpty()).ToList ();
            GroupedMedicineListFiltered = filtermodel.GroupBy(p => p.Medicine.Name).ToList();
            NotifyDataSetChanged();
        }

        public void ClearFilter()
        {
            // Notifies only when a filter was active, avoiding a needless redraw.
            if (FilteredMedicineList != null)
            {
                FilteredMedicineList = null;
                NotifyDataSetChanged();
            }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            // Reads the key from the unfiltered groups in both modes.
            return GroupedMedicineList[position].Key;
        }

        public Java.Lang.Object[] GetSections()
        {
            // Uses the headers that match the current mode.
            if (FilteredMedicineList == null)
                return sectionHeaders;
            else
                return filteredSectionHeaders;
        }

        /// <summary>
        /// In unfiltered mode a section index at or beyond the number of map entries returns 0; for
        /// a 3-entry map, section 5 gives position 0.
        /// </summary>
        public int GetPositionForSection(int section)
        {
            if (FilteredMedicineList != null && filteredSectionForPositionMap != null)
                return filteredPositionForSectionMap[section];
            else if(positionForSectionMap.Count > section)
                return positionForSectionMap[section];

            return 0;

        }

        /// <summary>
        /// A position without its own entry returns the value under key Count - 1; for a 4-entry
        /// map keyed 0 to 3, that is the last section.
        /// </summary>
        public int GetSectionForPosition(int position)
        {
            if (FilteredMedicineList != null && filteredSectionForPositionMap != null)
            {
                if (filteredSectionForPositionMap.ContainsKey(position))
                {
                    return filteredSectionForPositionMap[position];
                }

                return filteredSectionForPositionMap[filteredSectionForPositionMap.Count - 1];
            }
            else if(sectionForPositionMap != null)
            {
                if (sectionForPositionMap.ContainsKey(position))
                {
                    return sectionForPositionMap[position];
                }

                return sectionForPositionMap[sectionForPositionMap.Count - 1];
            }

            return 0;
        }
    }
}
