/*
 * Shows a Section's list of medicines as rows inflated into a LinearLayout, and rebuilds all rows
 * on each SetSectionData. Data that arrives before the view exists is stored and applied in
 * OnCreateView. Nothing is written back to the section.
 */
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Interface;
using SelmeTia.ViewModels;

namespace SelmeTia.Droid.Components.Pharmacy.Order
{
    /// <summary>
    /// The medicines section of the order overview: a row per medicine to order.
    /// </summary>
    public class MedicinesFragment : Android.Support.V4.App.Fragment, ISectionFragment<List<SelmeTia.ViewModels.OrderStatus.Medicine>>
    {
        private TextView txtTitle;
        private LinearLayout llMedicines;
        private Section<List<SelmeTia.ViewModels.OrderStatus.Medicine>> sectionData;

        public static MedicinesFragment NewInstance()
        {
            return new MedicinesFragment();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_order_medicines, container, false);
            txtTitle = view.FindViewById<TextView>(Resource.Id.txtTitle);
            llMedicines = view.FindViewById<LinearLayout>(Resource.Id.llMedicines);

            if (sectionData != null)
            {
                SetSectionData(sectionData);
            }

            return view;
        }

        public void SetSectionData(Section<List<SelmeTia.ViewModels.OrderStatus.Medicine>> sectionData)
        {
            this.sectionData = sectionData;

            // Before OnCreateView the layout is null; the data is only stored.
            if (llMedicines == null)
                return;

            txtTitle.Text = sectionData.Title;
            // Clears the old rows so repeated calls do not stack duplicates.
            llMedicines.RemoveAllViews();

            var inflater = LayoutInflater.From(Context);
            foreach (var medicine in sectionData.Content ?? new List<SelmeTia.ViewModels.OrderStatus.Medicine>())
            {
                // The parent is passed for layout parameters only (attachToRoot false); the row is
                // added explicitly below.
                var row = inflater.Inflate(Resource.Layout.simple_list_row, llMedicines, false);
                row.FindViewById<TextView>(Resource.Id.txtTitle).Text = medicine.Title;

                var subtitle = row.FindViewById<TextView>(Resource.Id.txtSubtitle);
                // Strips spaces and commas from both ends, so " 10 mg, " becomes "10 mg". A null
                // description leaves the text empty, and the subtitle is then hidden.
                subtitle.Text = medicine.Description?.Trim(' ', ',');
                subtitle.Visibility = string.IsNullOrWhiteSpace(subtitle.Text) ? ViewStates.Gone : ViewStates.Visible;

                row.FindViewById<ImageView>(Resource.Id.imgIcon).Visibility = ViewStates.Gone;
                llMedicines.AddView(row);
            }

            // A null or empty list added no rows above, so a single placeholder text stands in for
            // them.
            if (sectionData.Content == null || sectionData.Content.Count == 0)
            {
                var empty = new TextView(Context);
                empty.Text = "Geen medicijnen uit uw lijst gekozen";
                llMedicines.AddView(empty);
            }
        }
    }
}
