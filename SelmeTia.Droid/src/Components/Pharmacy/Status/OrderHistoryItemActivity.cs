/*
 * Shows the details of one stored past order, chosen by the itemId intent extra. It shows the
 * order's products, comment and statuses in a RecyclerView, the order photo for hub photo orders,
 * and the order date as the toolbar title. A re-order button starts CustomOrderActivity for custom
 * orders; when that activity returns Ok, this one returns Ok too and closes. When the extra is
 * missing or 0, none of the views are filled.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.Pharmacy.Order;
using SelmeTia.Droid.Helpers;
using SelmeTia.Models;
using SelmeTia.Models.UserDB.Order;
using Xamarin.Essentials;

namespace SelmeTia.Droid.Components.Pharmacy.Status
{
    [Activity(Label = "OrderHistoryItemActivity")]
    public class OrderHistoryItemActivity : SelmeTiaSecureActivity
    {
        /// <summary>
        /// Intent extra key holding the ID of the order to show. A value of 0 is treated as absent.
        /// </summary>
        public const string KEY_ITEM_ID = "itemId";
        OrderHistoryItem mItem;
        /// <summary>
        /// Request code that ties the re-order result back to ReOrderCustom.
        /// </summary>
        const int REQUEST_NEW_ORDER = 1;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.fragment_status);
            int itemId = this.Intent.GetIntExtra(KEY_ITEM_ID, 0);
            if (itemId != 0)
            {
                mItem = OrderHistoryItem.Get(itemId);
                // LoadChildren runs before the adapter is built, since the adapter reads Products,
                // Statuses and Comment in its constructor.
                mItem.LoadChildren(false, false);

                //Load statuses and medicines
                RecyclerView productsRecyclerView = FindViewById<RecyclerView>(Resource.Id.rv_products);
                Android.Support.V7.Widget.LinearLayoutManager sectionLayoutManager = new Android.Support.V7.Widget.LinearLayoutManager(this);
                sectionLayoutManager.Orientation = Android.Support.V7.Widget.LinearLayoutManager.Vertical;
                productsRecyclerView.SetLayoutManager(sectionLayoutManager);
                HistoryOrderMedicinesDetailAdapter adapter = new HistoryOrderMedicinesDetailAdapter(this, mItem);
                productsRecyclerView.SetAdapter(adapter);

                FindViewById<Button>(Resource.Id.btnOrderAgain).Click += (sender, e) => {
                    // The event is logged for every order type, but only custom orders start a
                    // re-order.
                    AnalyticsSDkHelper.Instance.LogEvent("pharmacy_order_flow_reorder");

                    if (mItem.TypeOfOrder == OrderType.CustomOrder) {
                        ReOrderCustom();
                    }
                };

                if (mItem.TypeOfOrder == OrderType.HubPhotoOrder) {
                    // Only hub photo orders show the photo decoded from base64. Other types hide
                    // both the image and its caption.
                    FindViewById<ImageView>(Resource.Id.img_order).SetImageBitmap(PicturePickerHelper.Base64ToBitmap(mItem.PhotoBase64));
                } else {
                    FindViewById<ImageView>(Resource.Id.img_order).Visibility = ViewStates.Gone;
                    FindViewById<TextView>(Resource.Id.txt_photo_order).Visibility = ViewStates.Gone;
                }

                InitToolBar();
            }
        }

        void ReOrderCustom()
        {
            Intent reOrderIntent = new Intent(this, typeof(CustomOrderActivity));
            // Tells CustomOrderActivity that this is a re-order and which past order it comes
            // from.
            reOrderIntent.PutExtra("fromOldOrder", true);
            reOrderIntent.PutExtra("historyOrderId", mItem.ID);
            this.StartActivityForResult(reOrderIntent, REQUEST_NEW_ORDER);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // A completed re-order passes Ok back to this activity's caller and closes the detail
            // view.
            if (requestCode == REQUEST_NEW_ORDER && resultCode == Result.Ok)
            {
                this.SetResult(Result.Ok);
                this.Finish();
            }
        }

        void InitToolBar()
        {
            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolBarActionbar);
            this.SetSupportActionBar(toolbar);
            // The title is the order date in local time, with the month written out in full.
            SupportActionBar.Title = mItem.Date.ToLocalTime().ToString("dd MMMM yyyy");
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);
        }


        protected override void OnResume()
        {
            base.OnResume();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Returns true without adding items, so the toolbar shows only the up button.
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Any menu item closes the activity, which covers the up button enabled in
            // InitToolBar.
            this.Finish();
            return true;
        }
    }
}
