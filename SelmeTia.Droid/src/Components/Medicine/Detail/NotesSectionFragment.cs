/*
 * Binds a Section<TextField> to an editable notes box and writes each text change back into the
 * field's Value, so the section holds the current text when the screen saves it. The binding flag
 * marks updates made by SetSectionData, so the TextChanged handler does not echo them back into
 * the field. Data given before the view exists is stored and bound in OnCreateView, and a missing
 * section or content hides the view.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Interface;
using SelmeTia.ViewModels;
using Fragment = Android.Support.V4.App.Fragment;

namespace SelmeTia.Droid.Components.Medicine.Detail
{
    /// <summary>
    /// The user's own notes on a medicine; what is typed goes into the section's field, which the screen saves.
    /// </summary>
    public class NotesSectionFragment : Fragment, ISectionFragment<TextField>, IHideable
    {
        private View rootView;
        private TextView txtTitle;
        private EditText etNotes;
        private Section<TextField> sectionData;
        /// <summary>
        /// True only while SetSectionData writes into the views; the TextChanged handler checks it.
        /// </summary>
        private bool binding;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            rootView = inflater.Inflate(Resource.Layout.fragment_medication_detail_notes, container, false);
            txtTitle = rootView.FindViewById<TextView>(Resource.Id.txtSectionTitle);
            etNotes = rootView.FindViewById<EditText>(Resource.Id.etNotes);

            etNotes.TextChanged += (sender, args) =>
            {
                // The comparison skips writes that would leave Value unchanged, and content that
                // is null is never written.
                if (!binding && sectionData?.Content != null && sectionData.Content.Value != etNotes.Text)
                    sectionData.Content.Value = etNotes.Text;
            };

            if (sectionData != null)
                SetSectionData(sectionData);
            else
                rootView.Visibility = ViewStates.Gone;

            return rootView;
        }

        public void SetSectionData(Section<TextField> sectionData)
        {
            this.sectionData = sectionData;
            if (rootView == null)
                return;

            if (sectionData?.Content == null)
            {
                Hide();
                return;
            }

            binding = true;
            rootView.Visibility = ViewStates.Visible;
            txtTitle.Text = sectionData.Title;
            etNotes.Hint = sectionData.Content.Placeholder;
            // Text is set only when it differs, so a box that already shows the stored value is
            // not rewritten and raises no TextChanged.
            if (etNotes.Text != sectionData.Content.Value)
                etNotes.Text = sectionData.Content.Value;
            binding = false;
        }

        public void Hide()
        {
            if (rootView != null)
                rootView.Visibility = ViewStates.Gone;
        }
    }
}
