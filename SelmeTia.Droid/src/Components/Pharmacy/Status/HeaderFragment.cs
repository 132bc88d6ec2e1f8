/*
 * Shows a section header with a title and a second line taken from the Header content's Type.
 * SetSectionData can arrive before the view is created: it stores the section and writes text only
 * once the TextViews exist, and OnCreateView replays the stored section.
 */
using System;

using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using SelmeTia.Droid.Components.Generic.Fragments;
using SelmeTia.ViewModels;
using SelmeTia.ViewModels.OrderStatus;
using Android.Widget;

namespace SelmeTia.Droid.Components.Pharmacy.Status {
    public class HeaderFragment : Android.Support.V4.App.Fragment, Generic.Interface.ISectionFragment<Header> {

        TextView txtTitle, txtContent;

        Section<Header> sectionData;

        public static HeaderFragment NewInstance() {
            return new HeaderFragment();
        }

        public override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
            View view = inflater.Inflate(Resource.Layout.status_header_sub_title, container, false);
            txtTitle = view.FindViewById<TextView>(Resource.Id.txt_title);
            txtContent = view.FindViewById<TextView>(Resource.Id.txt_content);

            if (sectionData != null) {
                this.SetSectionData(sectionData);
            }
            return view;
        }

        /// <summary>
        /// A null txtTitle means the view is not created yet. The stored section is then applied
        /// later by OnCreateView.
        /// </summary>
        public void SetSectionData(Section<Header> sectionData) {
            this.sectionData = sectionData;

            if (txtTitle != null) {
                txtTitle.Text = sectionData.Content.Title;
                txtContent.Text = sectionData.Content.Type;
            }
        }
    }
}
