/*
 * Shows a medicine's stock as "amount description" in the shared detail-section layout, with an
 * optional footer, and a button that opens ProductStockActivity for the user product. That
 * activity is started through the hosting Activity with MedicationDetailActivity.REQUEST_STOCK, so
 * its result is delivered to the activity rather than to this fragment. Section data follows the
 * same store-then-bind order as the other detail sections: it is stored at any time, bound once
 * the view exists, and hidden when missing.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Interface;
using SelmeTia.Droid.Components.Medicine.Activities;
using SelmeTia.ViewModels;
using SelmeTia.ViewModels.MedicationDetail;
using Fragment = Android.Support.V4.App.Fragment;

namespace SelmeTia.Droid.Components.Medicine.Detail
{
    /// <summary>
    /// The stock of a medicine on its detail screen: what is left and how long it lasts; a button opens the stock entry.
    /// </summary>
    public class StockSectionFragment : Fragment, ISectionFragment<Stock>, IHideable
    {
        private View rootView;
        private TextView txtTitle;
        private TextView txtContent;
        private TextView txtFooter;
        private Section<Stock> sectionData;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            rootView = inflater.Inflate(Resource.Layout.fragment_medication_detail_section, container, false);
            txtTitle = rootView.FindViewById<TextView>(Resource.Id.txtSectionTitle);
            txtContent = rootView.FindViewById<TextView>(Resource.Id.txtSectionContent);
            txtFooter = rootView.FindViewById<TextView>(Resource.Id.txtSectionFooter);

            var btnStock = rootView.FindViewById<Button>(Resource.Id.btnSectionAction);
            btnStock.Text = "Voorraad aanpassen";
            btnStock.Click += (sender, args) => OpenStock();

            if (sectionData != null)
                SetSectionData(sectionData);
            else
                rootView.Visibility = ViewStates.Gone;

            return rootView;
        }

        public void SetSectionData(Section<Stock> sectionData)
        {
            this.sectionData = sectionData;
            if (rootView == null)
                return;

            if (sectionData?.Content == null)
            {
                Hide();
                return;
            }

            rootView.Visibility = ViewStates.Visible;
            txtTitle.Text = sectionData.Title;
            // Amount and Description are joined with one space, so an amount of 30 with
            // description "tabletten" reads "30 tabletten".
            txtContent.Text = sectionData.Content.Amount + " " + sectionData.Content.Description;
            txtFooter.Text = sectionData.Footer;
            // A null or empty footer hides the footer view instead of leaving an empty line.
            txtFooter.Visibility = string.IsNullOrEmpty(sectionData.Footer) ? ViewStates.Gone : ViewStates.Visible;
        }

        public void Hide()
        {
            if (rootView != null)
                rootView.Visibility = ViewStates.Gone;
        }

        private void OpenStock()
        {
            // Without stock content or a user product, the button does nothing.
            var userProduct = sectionData?.Content?.UserProduct;
            if (userProduct == null)
                return;

            var intent = new Intent(Activity, typeof(ProductStockActivity));
            // The user product is passed by its Id under the key "USERPRODUCT_ID".
            intent.PutExtra("USERPRODUCT_ID", userProduct.Id);
            Activity.StartActivityForResult(intent, MedicationDetailActivity.REQUEST_STOCK);
        }
    }
}
