/*
 * Edits the string content of a Section as free text. Each change in the box is written straight
 * into the section, and SetSectionData pushes the section's title and content into the view.
 * Section data may arrive before the view exists; it is stored and applied in OnCreateView.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Interface;
using SelmeTia.ViewModels;

namespace SelmeTia.Droid.Components.Pharmacy.Order
{
    /// <summary>
    /// The comments section of the order overview: a message for the pharmacy (also the products typed on the first page); kept in the section.
    /// </summary>
    public class CommentsFragment : Android.Support.V4.App.Fragment, ISectionFragment<string>
    {
        private TextView txtTitle;
        private EditText etComments;
        private Section<string> sectionData;

        public static CommentsFragment NewInstance()
        {
            return new CommentsFragment();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_order_comments, container, false);
            txtTitle = view.FindViewById<TextView>(Resource.Id.txtTitle);
            etComments = view.FindViewById<EditText>(Resource.Id.etComments);
            etComments.Hint = "Bijvoorbeeld: ik haal de medicijnen zelf op";

            // Writes into the same Section object the caller holds, so typed text reaches it
            // without a separate save.
            etComments.TextChanged += (sender, args) =>
            {
                if (sectionData != null)
                {
                    sectionData.Content = etComments.Text;
                }
            };

            if (sectionData != null)
            {
                SetSectionData(sectionData);
            }

            return view;
        }

        public void SetSectionData(Section<string> sectionData)
        {
            this.sectionData = sectionData;

            // Before OnCreateView the views are null; the data is only stored and applied later.
            if (etComments == null)
                return;

            txtTitle.Text = sectionData.Title;
            // Setting Text raises TextChanged, which writes the text back; skipping equal text
            // avoids that round trip on every push. Null content counts as empty.
            if (etComments.Text != (sectionData.Content ?? ""))
            {
                etComments.Text = sectionData.Content ?? "";
            }
        }
    }
}
