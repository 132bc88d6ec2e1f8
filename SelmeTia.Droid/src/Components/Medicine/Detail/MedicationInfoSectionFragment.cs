/*
 * Shows the detail-screen section about what a medicine is. It is built from a
 * Section<MedicationInfo> as a title line followed by "Description: Content" lines, plus a button
 * that asks the hosting MedicationDetailActivity to change the user's product. SetSectionData
 * stores the data and binds it only once rootView exists, and OnCreateView replays stored data, so
 * the data may arrive before or after the view is created. A missing section or missing content
 * hides the whole section.
 */
using System.Linq;
using Android.OS;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Interface;
using SelmeTia.ViewModels;
using SelmeTia.ViewModels.MedicationDetail;
using Fragment = Android.Support.V4.App.Fragment;

namespace SelmeTia.Droid.Components.Medicine.Detail
{
    /// <summary>
    /// What the medicine is (brand or maker, form, strength). The user's own medicines can be changed for another
    /// product from here.
    /// </summary>
    public class MedicationInfoSectionFragment : Fragment, ISectionFragment<MedicationInfo>, IHideable
    {
        private View rootView;
        private TextView txtTitle;
        private TextView txtContent;
        private Button btnChange;
        private Section<MedicationInfo> sectionData;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            rootView = inflater.Inflate(Resource.Layout.fragment_medication_detail_section, container, false);
            txtTitle = rootView.FindViewById<TextView>(Resource.Id.txtSectionTitle);
            txtContent = rootView.FindViewById<TextView>(Resource.Id.txtSectionContent);
            // The shared section layout has a footer that this section never fills, so it is
            // hidden once here.
            rootView.FindViewById(Resource.Id.txtSectionFooter).Visibility = ViewStates.Gone;

            btnChange = rootView.FindViewById<Button>(Resource.Id.btnSectionAction);
            btnChange.Text = "Medicijn wijzigen";
            // The as-cast with ?. makes a tap do nothing when the fragment is detached (Activity
            // null) or hosted by another activity type.
            btnChange.Click += (sender, args) => (Activity as MedicationDetailActivity)?.ChangeUserProduct();

            if (sectionData != null)
                SetSectionData(sectionData);
            else
                rootView.Visibility = ViewStates.Gone;

            return rootView;
        }

        public void SetSectionData(Section<MedicationInfo> sectionData)
        {
            this.sectionData = sectionData;
            if (rootView == null)
                return;

            if (sectionData?.Content == null)
            {
                Hide();
                return;
            }

            var info = sectionData.Content;
            // A null Items counts as an empty list, and items lacking a description or content are
            // dropped. For example, Description "Sterkte" with Content "500 mg" becomes the line
            // "Sterkte: 500 mg".
            var lines = (info.Items ?? new MedicationInfo.InfoItem[0])
                .Where(item => !string.IsNullOrEmpty(item.Description) && !string.IsNullOrEmpty(item.Content))
                .Select(item => item.Description + ": " + item.Content);

            rootView.Visibility = ViewStates.Visible;
            txtTitle.Text = sectionData.Title;
            // The info title goes first and empty entries are filtered out, so no blank lines
            // appear: a title plus two complete items gives three lines.
            txtContent.Text = string.Join("\n", new[] { info.Title }.Concat(lines).Where(line => !string.IsNullOrEmpty(line)));
            // The change button appears only for content marked CanEdit.
            btnChange.Visibility = info.CanEdit ? ViewStates.Visible : ViewStates.Gone;
        }

        public void Hide()
        {
            if (rootView != null)
                rootView.Visibility = ViewStates.Gone;
        }
    }
}
