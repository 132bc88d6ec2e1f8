/*
 * Records a one-off intake from a date and time that start at the current moment, a required
 * description and a dose for one or more of the user's products. NewInstance can limit the list to
 * a single product, which is preselected with dose 1, and then the add-medicine button is hidden.
 * Products are loaded once the database connection is ready. Toggling or tapping a row opens an
 * amount dialog, and clearing a toggle sets its dose back to zero. Saving checks the input, asks
 * for confirmation when the time is in the future, hands the chosen doses to
 * IntakeHistoryController.GenerateOneTimeIntake, returns the time to the caller and navigates to
 * the week history.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Interface;
using SelmeTia.Droid.Helpers;
using SelmeTia.Models.UserDB;
using SelmeTia.ViewModels;
using Views;
using SelmeTia.Droid.Components.Medicine;
using SelmeTia.Droid.Components.Intake.Dialogs;
using SelmeTia.Droid.Components.Generic.Adapters;
using SelmeTia.Droid.App;

namespace SelmeTia.Droid.Components.Intake.Fragments
{
	public class OneTimeIntakeFragment : Generic.Fragments.DataFragment, DatePickerDialog.IOnDateSetListener, TimePickerDialog.IOnTimeSetListener
	{
		private const int MED_ADDED = 1;
        /// <summary>
        /// Result-intent extra that carries the saved intake time, encoded with SecondsSince1970.
        /// </summary>
        public const string KeyNewDateEntered = "DateNewItem";

        /// <summary>
        /// Argument key for the optional product id; a null value means all products are offered.
        /// </summary>
        private const string OnlyForProduct = "OnlyForProduct";
        
        private string userProductId;

		/// <summary>
		/// Holds the chosen date and time together; each picker replaces only its own part.
		/// </summary>
		private DateTime time;
		private InputFieldTextBlock dateField;
		private InputFieldTextBlock timeField;
		/// <summary>
		/// These flags let only the first callback after a picker is opened change the time; each
		/// field click resets its flag.
		/// </summary>
		private bool dateAlreadySet = false;
		private bool timeAlreadySet = false;
        GeneralItemAdapter adapter;
		List<SelectMedicineViewModel> products;
        RecyclerView rvMedicines;

        public static OneTimeIntakeFragment NewInstance(string forProduct = null)
        {
            var frag = new OneTimeIntakeFragment();
            frag.Arguments = new Bundle();
            frag.Arguments.PutString(OnlyForProduct, forProduct);
            return frag;
        }

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var v = inflater.Inflate(Resource.Layout.fragment_onetimeintake, container, false);
            rvMedicines = v.FindViewById<RecyclerView>(Resource.Id.products);

            // Missing arguments are treated like a null product id, so the full product list is
            // shown.
            userProductId = Arguments?.GetString(OnlyForProduct);

			v.FindViewById<EditText>(Resource.Id.txtstatus).Text = Context.GetString(Resource.String.UserDescription);

			time = DateTime.Now;
            dateField = v.FindViewById<InputFieldTextBlock>(Resource.Id.addonetime_date);
            timeField = v.FindViewById<InputFieldTextBlock>(Resource.Id.addonetime_time);
			timeField.Body = time.ToString("HH:mm");
			dateField.Body = time.ToString("dd-MM-yyyy");

            dateField.Click += (sender, e) =>
			{
				dateAlreadySet = false;
				DatePickerFragment.NewInstance(this, time).Show(FragmentManager, null);
			};
			timeField.Click += (sender, e) =>
			{
				timeAlreadySet = false;
                new TimePickerDialog(Activity, this, time.Hour, time.Minute, true).Show();
			};

            var btnAddMed = v.FindViewById<Button>(Resource.Id.button_medicine_overview_add);
            if (userProductId != null)
            {
                btnAddMed.Visibility = ViewStates.Gone;
            }
            btnAddMed.Click += (object sender, EventArgs args) =>
            {
				// When this remote-config check returns true, an update message is shown instead
				// of the add options.
				if (RemoteconfigHelper.UxDeprecated("onetimeintakeframgent:btnaddmeds"))
				{
					Toast.MakeText(Activity, GetString(Resource.String.update_message), ToastLength.Long).Show();
					return;
				}
                // After a medicine has been added, the callback appends any new products to the
                // existing list.
                AddMedicineHelper addMedicine = new AddMedicineHelper(this, t =>
                {
                    this.UpdateMedicines();
                });

                addMedicine.ScanSingleMedicine = true;
                addMedicine.ShowAddMedOptions();
            };

            rvMedicines.SetLayoutManager(new LinearLayoutManager(Activity));
			ViewCompat.SetNestedScrollingEnabled(rvMedicines, false);
			HasOptionsMenu = true;

            AnalyticsSDkHelper.Instance.LogEvent("incidential_intake_view");

			return v;
		}

        protected override void OnDatabaseConnected()
        {
            // A non-null list means the products were already loaded. Returning from the
            // add-medicine flow keeps the current selections instead of rebuilding the list.
            if (products != null) return; // We are returning from an intent to add an user product

            SetProducts();

            SetAdapter();
        }

        private void SetProducts()
        {
            // Find existing products
            products = new List<SelectMedicineViewModel>();
            // With a product id the list holds only that product; otherwise it holds all products
            // sorted by NicknameAdaptedTitle.
            var userProducts = userProductId == null ? UserProduct.GetAll().OrderBy(p => p.NicknameAdaptedTitle).ToList() : new List<UserProduct>() { UserProduct.Get(userProductId) };
            foreach (UserProduct product in userProducts)
            {
                var medicine = new SelectMedicineViewModel(product);
                products.Add(medicine);

                // Only the restricted product is preselected, with dose 1; all other rows start
                // with no dose.
                if (product.Id == userProductId)
                {
                    medicine.Dose = 1;
                    medicine.Selected = true;
                }
            }
        }

        private void SetAdapter()
        {
            var populator = new MedicationOverviewPopulator(products, Activity, Resource.Layout.element_list_med_toggle, false);

            adapter = new GeneralItemAdapter(populator);

            populator.MedicineToggled += (selectedMedicine) =>
            {
                // Show dialog
                var position = selectedMedicine.Id;
                if (selectedMedicine.Toggled)
                {
                    ShowAmountDialog(position);
                }
                else
                {
                    // Clearing a toggle sets the dose to zero, and save leaves out doses at or
                    // below 0.001.
                    products[position].Dose = 0f;
                    adapter.NotifyItemChanged(position);
                }
            };

            populator.MedicineClicked += i =>
            {
                // Negative positions are ignored, so no dialog opens for them.
                if (i < 0) return;
                ShowAmountDialog(i);
            };

            rvMedicines.SetAdapter(adapter);
        }

		private void ShowAmountDialog(int position)
        {
            var medicine = products[position];
            // Doses at or below 0.001 count as unset, so the dialog opens at 1. A row with dose 0
            // opens at 1, while a row with 2.5 opens at 2.5.
            var dose = medicine.Dose > 0.001 ? medicine.Dose : 1;

            var trans = FragmentManager.BeginTransaction();
            var dialog = new AmountSelectionDialog(medicine.Product, (objects, dose1) =>
            {
                // Confirming the dialog stores the chosen dose and marks the row as selected.
                medicine.Dose = dose1;
                medicine.Selected = true;
                adapter.NotifyItemChanged(position);
            }, doseAmount: dose, action: () =>
            {
                // This callback keeps the row selected only if it already has a dose, so
                // cancelling on a new toggle deselects the row again.
                medicine.Selected = medicine.Dose > 0.001;
                adapter.NotifyItemChanged(position);
            });

            dialog.Show(trans, "dialog");
        }

		public void OnDateSet(DatePicker view, int year, int monthOfYear, int dayOfMonth)
		{
			if (!dateAlreadySet)
			{
				dateAlreadySet = true;
				// DatePicker months are zero-based, so March arrives as 2 and becomes month 3. The
				// hour and minute are kept, and seconds are reset to 0.
				time = new DateTime(year, monthOfYear + 1, dayOfMonth, time.Hour, time.Minute, 0);
				dateField.Body = time.ToString("dd-MM-yyyy");
			}
		}

		public void OnTimeSet(TimePicker view, int hour, int minute)
		{
			if (!timeAlreadySet)
			{
				timeAlreadySet = true;
				// Keeps the chosen date and seconds are reset to 0, so picking 14:05 gives
				// 14:05:00 on the same day.
				time = new DateTime(time.Year, time.Month, time.Day, hour, minute, 0);
				timeField.Body = time.ToString("HH:mm");
			}
		}

		public void save(bool knownChoice=false)
		{
			var description = View.FindViewById<EditText>(Resource.Id.txtstatus);
			// An empty or whitespace-only description puts an error on the field and stops the
			// save.
			if (description.Text == null || description.Text.Trim().Equals(""))
			{
				description.Error = "Vul aub een tekst in";
				return;
			}
            if (!products.Any(p => p.Dose > 0.001))
            {
                Toast.MakeText(Activity, Resource.String.medicineoverview_no_med_selected, ToastLength.Long).Show();
                return;
            }
            // DateTime comparison ignores Kind, so this checks whether the chosen wall-clock time
            // is later than now. knownChoice skips the prompt once the user has confirmed.
            if (time > DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Utc) && !knownChoice)
            {
                var builder = new Android.App.AlertDialog.Builder(Activity);
                builder.SetMessage(string.Format(AppResources.OneTimeIntakeFutureAlarmConfirmation, time.ToString("d MMMM"), time.Hour, time.Minute));
                builder.SetPositiveButton(Resource.String.result_ok, (a, b) => {
                    // The repeated call runs the earlier checks again and then saves without
                    // prompting.
                    save(true);
                });
                builder.Show();
                return;
            }

            // Only rows whose dose is above 0.001 are passed on, together with their product and
            // dose.
            var medsToUse = new List<(ILocalUserProduct, float)>();
            foreach (var p in products)
            {
                if (p.Dose > 0.001)
                {
                    medsToUse.Add((p.Product, p.Dose));
                }
            }

            IntakeHistoryController.GenerateOneTimeIntake(time, description.Text, medsToUse, StockLeft);
            var resultIntent = new Intent();

            // The caller reads the saved time from this extra after receiving Result.Ok.
            resultIntent.PutExtra(KeyNewDateEntered, time.SecondsSince1970());
            Activity.SetResult(Result.Ok, resultIntent);
            GoToUp();
        }

        void StockLeft(UserProduct userProduct, string title, string message)
        {
            (Activity.Application as MedApplication).StockLeft(userProduct, title, message);
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
		{
            // Only a successful scan or search refreshes the list; any other result goes to the
            // base class.
            bool scanned = requestCode == AddMedicineHelper.ScanRequest && resultCode == (int)Result.Ok;
            bool searched = requestCode == AddMedicineHelper.SearchRequest && resultCode == (int)Result.Ok;

            if (scanned || searched)
            {
                UpdateMedicines();
                return;
            }

            base.OnActivityResult(requestCode, resultCode, data);
		}

        private void UpdateMedicines()
        {
            foreach (var product in UserProduct.GetAll())
            {
                // Only products not yet listed are added, so existing doses and selections stay in
                // place. New products are appended at the end without sorting.
                if (products.All(m => m.Product.Id != product.Id))
                {
                    products.Add(new SelectMedicineViewModel(product));
                }
            }

            // A full refresh is used because items may have been appended anywhere after the last
            // known row.
            adapter.NotifyDataSetChanged();
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);

            // The menu is cleared first so it holds only this fragment's items.
            menu.Clear();
            inflater.Inflate(Resource.Menu.menu_onetimeintake, menu);
        }

	    public override bool OnOptionsItemSelected(IMenuItem item)
	    {
	        Logger.Log(Resources.GetResourceName(item.ItemId));
	        switch (item.ItemId)
	        {
	            case Resource.Id.action_save:
	                save();
	                return true;
                case Android.Resource.Id.Home:
                    GoToUp();
                    return true;
	        }
	        return base.OnOptionsItemSelected(item);
	    }

		void GoToUp()
		{
            // Both the up action and a successful save navigate to the week history path.
            NavHelper.ToParentWithPath(Activity as AppCompatActivity, "/history/week");
		}

	}
}
