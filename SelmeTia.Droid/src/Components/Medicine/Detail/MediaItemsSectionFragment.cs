/*
 * Shows a titled list of media items from one section of the detail view model. The adapter starts
 * empty in OnCreateView and gets its items from SetSectionData. That call may come before the view
 * exists, in which case the section is kept and applied from OnCreateView. A section without items
 * hides the whole view.
 */
using System.Linq;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Interface;
using SelmeTia.Droid.Components.Medicine.Detail.ViewHolders;
using SelmeTia.ViewModels;
using SelmeTia.ViewModels.MedicationDetail;
using Fragment = Android.Support.V4.App.Fragment;

namespace SelmeTia.Droid.Components.Medicine.Detail
{
    /// <summary>
    /// More information on a medicine: its leaflet, videos and links, one row each (a category by its items); a tap
    /// opens it.
    /// </summary>
    public class MediaItemsSectionFragment : Fragment, ISectionFragment<MediaItem[]>, IHideable
    {
        private View rootView;
        private TextView txtTitle;
        private MedicationMediaSimpleRecyclerAdapter adapter;
        private Section<MediaItem[]> sectionData;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            rootView = inflater.Inflate(Resource.Layout.fragment_medication_detail_media, container, false);
            txtTitle = rootView.FindViewById<TextView>(Resource.Id.txtSectionTitle);

            var rvMedia = rootView.FindViewById<RecyclerView>(Resource.Id.rvMedia);
            rvMedia.SetLayoutManager(new LinearLayoutManager(Context));
            // Starts with an empty array so the list has an adapter before any section data
            // arrives.
            adapter = new MedicationMediaSimpleRecyclerAdapter(Activity, new MediaItem[0]);
            rvMedia.SetAdapter(adapter);

            if (sectionData != null)
                SetSectionData(sectionData);
            else
                rootView.Visibility = ViewStates.Gone;

            return rootView;
        }

        public void SetSectionData(Section<MediaItem[]> sectionData)
        {
            this.sectionData = sectionData;
            if (rootView == null)
                return;

            // A null section, null content and an empty array all hide the section.
            if (sectionData?.Content == null || sectionData.Content.Length == 0)
            {
                Hide();
                return;
            }

            rootView.Visibility = ViewStates.Visible;
            // After the title, the items are flattened one level. For example, a leaflet plus a
            // category holding two videos become three rows. A category whose SubItems is null
            // stays a row itself.
            txtTitle.Text = sectionData.Title;
            // a category shows as the items it holds
            adapter.SetNewModel(sectionData.Content
                .SelectMany(item => item.Type == MediaItemType.Category && item.SubItems != null ? item.SubItems : new[] { item })
                .ToArray());
        }

        public void Hide()
        {
            if (rootView != null)
                rootView.Visibility = ViewStates.Gone;
        }
    }
}
