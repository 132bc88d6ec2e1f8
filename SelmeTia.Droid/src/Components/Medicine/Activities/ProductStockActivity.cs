/*
 * Shows one medicine's current stock and stores a new amount typed by the user. The medicine is
 * loaded once the database is connected, either right away or on the first connection event. Until
 * then SaveStock does nothing. A valid save writes the stock, logs an analytics event, calls
 * MyProductsFragment.UpdateMedicines and closes with an OK result.
 */
using System.Globalization;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.Medicine.Fragments;
using SelmeTia.Droid.Helpers;
using SelmeTia.Models.UserDB;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace SelmeTia.Droid.Components.Medicine.Activities
{
    /// <summary>
    /// Enters the stock of one of the user's medicines ("USERPRODUCT_ID"). Opened from the medicine list, the stock
    /// warning and its notification ("notificationId", removed once the stock is entered).
    /// </summary>
    [Activity(Label = "Voorraad", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ProductStockActivity : SelmeTiaSecureActivity
    {
        /// <summary>
        /// Null until LoadProduct finds the medicine. SaveStock checks it before doing anything.
        /// </summary>
        private UserProduct _userProduct;
        private TextView _txtProduct;
        private TextView _txtCurrent;
        private EditText _etAmount;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_product_stock);

            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.Title = "Voorraad";
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);

            _txtProduct = FindViewById<TextView>(Resource.Id.txtStockProduct);
            _txtCurrent = FindViewById<TextView>(Resource.Id.txtStockCurrent);
            _etAmount = FindViewById<EditText>(Resource.Id.etStockAmount);
            FindViewById<Button>(Resource.Id.btnStockSave).Click += (sender, e) => SaveStock();

            // An id of 0 means no notification. A nonzero id is cancelled as soon as the screen
            // opens.
            var notificationId = Intent.GetIntExtra("notificationId", 0);
            if (notificationId != 0)
            {
                (GetSystemService(Context.NotificationService) as NotificationManager)?.Cancel(notificationId);
            }

            if (IsDatabaseConnected)
            {
                LoadProduct();
            }
            else
            {
                // Waits for the first connection instead of reading from a closed database.
                DatabaseConnectionChanged += DbConnectionChanged;
            }
        }

        private void DbConnectionChanged(bool isConnected)
        {
            if (isConnected)
            {
                // Unsubscribes on the first connection so the product loads only once. LoadProduct
                // touches views, so it is posted to the UI thread.
                DatabaseConnectionChanged -= DbConnectionChanged;
                RunOnUiThread(LoadProduct);
            }
        }

        protected override void OnDestroy()
        {
            // Removes the handler in case no connection came before the screen closed. Removing a
            // handler that was never added does nothing.
            DatabaseConnectionChanged -= DbConnectionChanged;
            base.OnDestroy();
        }

        private void LoadProduct()
        {
            var id = Intent.GetStringExtra("USERPRODUCT_ID");
            // A missing id and a medicine that is no longer found both end the screen with a
            // message.
            _userProduct = id == null ? null : UserProduct.Get(id);
            if (_userProduct == null)
            {
                Toast.MakeText(this, "Dit medicijn bestaat niet meer.", ToastLength.Long).Show();
                Finish();
                return;
            }

            _txtProduct.Text = _userProduct.NicknameAdaptedTitle;
            ShowCurrentStock();
        }

        private void ShowCurrentStock()
        {
            // A negative stock means none has been entered. Otherwise the amount shows with at
            // most two decimals and a decimal comma: 2.5 shows as 2,5, 3 as 3, and 1.256 as 1,26.
            _txtCurrent.Text = _userProduct.Stock < 0
                ? "Er is nog geen voorraad ingevuld."
                : $"Huidige voorraad: {_userProduct.Stock.ToString("0.##", CultureInfo.InvariantCulture).Replace('.', ',')} {_userProduct.Unit(_userProduct.Stock)}";
        }

        private void SaveStock()
        {
            if (_userProduct == null)
            {
                return;
            }

            // A decimal comma becomes a point before invariant parsing, so "2,5" and "2.5" both
            // give 2.5. Empty text, text that is not a number and negative amounts are refused
            // with an error on the field.
            var text = _etAmount.Text?.Trim().Replace(',', '.');
            if (string.IsNullOrEmpty(text) || !float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var amount) || amount < 0)
            {
                _etAmount.Error = "Vul een geldige voorraad in";
                return;
            }

            _userProduct.Stock = amount;
            _userProduct.Save();
            AnalyticsSDkHelper.Instance.LogEvent("medicine_stock_set");
            MyProductsFragment.UpdateMedicines();

            Toast.MakeText(this, "Voorraad opgeslagen", ToastLength.Short).Show();
            SetResult(Result.Ok);
            Finish();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
