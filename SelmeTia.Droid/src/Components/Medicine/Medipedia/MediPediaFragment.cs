/*
 * Lets the user search a medicine catalogue, pick a product from a dialog, and then open its
 * details, add it to the user's own products or request a new medicine. The launch flags come from
 * the fragment arguments and are read in OnCreateView. Typing three or more characters runs a
 * background search whose results filter the list adapter on the UI thread. An item click builds a
 * product or strength dialog that calls ProductSelected. Adding a product goes through
 * ReplaceUserProductHelper, which calls UserProductReplaced, and both the add path and the
 * new-medicine path end in FinishAndPossibleStartIntakeActivity, which closes the hosting
 * activity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Text;
using Android.Views;
using Android.Widget;
using Java.Lang;
using SelmeTia.Controllers;
using SelmeTia.Droid.Components.Intake.Activities;
using SelmeTia.Droid.Components.Medicine.Fragments;
using SelmeTia.Droid.Components.More.Modules;
using SelmeTia.Droid.Helpers;
using SelmeTia.Models;
using SelmeTia.Models.UserDB;
using SelmeTia.Services;
using SelmeTia.Droid.Components.Medicine.Detail;
using IListAdapter = Android.Widget.IListAdapter;

namespace SelmeTia.Droid.Components.Medicine.Medipedia
{
	/// <summary>
	/// Implements IReplaceUserProductListener so that the ReplaceUserProductHelper created in
	/// AddMedicine can report its outcome back through UserProductReplaced.
	/// </summary>
	public class MediPediaFragment : Android.Support.V4.App.Fragment, IReplaceUserProductListener
    {
		// UI Settings
		private ListView _list;
        private EditText _searchView;
        private View btnEmptyView;
        private View txtEmptyView;
        private View llSearchView;
        private View txtNoInput;
        ProgressDialog progressDialog;

        /// <summary>
        /// When true, a selected product is added to the user's products instead of opening its
        /// detail screen. OnCreateView overwrites both public flags from the arguments, so values
        /// assigned directly before then are lost.
        /// </summary>
        public bool FromMedicat = false;
        public bool AddToIntake = false;
        private Activity _parentActivity;

        private ProgressBar _loader;

        private MedipediaController medipediaController;

        private MediPediaAdapter _mediPediaAdapter;

        const string KEY_FROMMEDICAT = "FromMedicat";
        const string KEY_ADDTOINTAKE = "AddToIntake";

        /// <summary>
        /// Stores the flags in the Arguments bundle so they survive fragment recreation and can be
        /// read back in OnCreateView.
        /// </summary>
        public static MediPediaFragment NewInstance(bool fromMedicat, bool addToIntake)
        {
            var fragment = new MediPediaFragment() { Arguments = new Bundle() };
            fragment.Arguments.PutBoolean(KEY_FROMMEDICAT, fromMedicat);
            fragment.Arguments.PutBoolean(KEY_ADDTOINTAKE, addToIntake);
            return fragment;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            medipediaController = new MedipediaController();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // A fragment without arguments falls back to false for both flags.
            FromMedicat = Arguments?.GetBoolean(KEY_FROMMEDICAT) ?? false;
            AddToIntake = Arguments?.GetBoolean(KEY_ADDTOINTAKE) ?? false;


            Fb.Log("medipedia_open");

            View view = inflater.Inflate(Resource.Layout.MedicineFindList, container, false);
            // The header layout is attached as a footer, so its request button sits below the
            // results. It is the second route to the request dialog, next to the empty view's
            // button.
            View customHeader = inflater.Inflate(Resource.Layout.CustomHeaderMedipediaNoSearch, null, false);
            _list = view.FindViewById<ListView>(Resource.Id.list);
            _list.AddFooterView(customHeader);

            var emptyView = view.FindViewById(Resource.Id.emptyView);
            _list.EmptyView = emptyView;

            btnEmptyView = emptyView.FindViewById<Button>(Resource.Id.btn_emptyview);
            txtEmptyView = emptyView.FindViewById<TextView>(Resource.Id.tv_empty_view);

            emptyView.FindViewById<Button>(Resource.Id.btn_emptyview).Click += delegate { MedicineRequestDialog(); };
            customHeader.FindViewById<Button>(Resource.Id.btn_emptyview).Click += delegate { MedicineRequestDialog(); };

            _list.FastScrollEnabled = true;

            // The adapter starts with no groups; rows only appear once Search passes results to
            // Filter.
            _mediPediaAdapter = new MediPediaAdapter(new List<IGrouping<string,Models.MedicineDB.Medicine>>(), Activity);
            _list.Adapter = _mediPediaAdapter;

            _loader = view.FindViewById<ProgressBar>(Resource.Id.progressBar1);
            _loader.Visibility = ViewStates.Gone;

            // An empty group shows a toast built from its key. A Product without a brand opens a
            // product dialog listing the distinct medicines of that product's group in the
            // filtered list; for example, three products sharing two medicineGuid values give two
            // entries. Branded products open a strengths dialog for the group, and Medicine groups
            // open a product dialog.
            _list.ItemClick += (s, e) => 
            {
                Fb.Log("medipedia_item_click");
                var itemIGroup = _mediPediaAdapter.GetItemById(e.Position);
                if (!itemIGroup.Any())
                {
                    Toast.MakeText(Activity, itemIGroup.Key + GetString(Resource.String.not_medicines_in_panel), ToastLength.Long).Show();
                    return;
                }
                var firstItem = itemIGroup.First();
                if (firstItem is Models.MedicineDB.Product)
                {
                    Models.MedicineDB.Product product = itemIGroup.First() as Models.MedicineDB.Product;
                    if (product.Brand.IsNullOrWhiteSpace())
                    {
                        var items = _mediPediaAdapter.GroupedMedicineListFiltered;

						var uniqueMedicines = new HashSet<string>();
                        var ungroupedProducts = new List<Models.MedicineDB.Medicine>();
						// First throws InvalidOperationException if no filtered group has a key
						// equal to the product's medicine name.
						foreach (var p in items.First(g => g.Key == product.Medicine.Name))
                        {
                            if (!uniqueMedicines.Contains(p.medicineGuid))
                            {
                                uniqueMedicines.Add(p.medicineGuid);
                                ungroupedProducts.Add(p.Medicine);
                            }
                        }

                        MedicineDialogHelper.BuildProductsDialog(Context, ungroupedProducts , ProductSelected)?.Show();
                    }
                    else
                    {
                        MedicineDialogHelper.BuildStrengthsDialog(Context, new List<Models.MedicineDB.Product>(itemIGroup.Select(g => g as Models.MedicineDB.Product)), ProductSelected)?.Show();
                    }
                }

                if (firstItem is Models.MedicineDB.Medicine)
                {
                    MedicineDialogHelper.BuildProductsDialog(Context, new List<Models.MedicineDB.Medicine>(itemIGroup.Select(g => g as Models.MedicineDB.Medicine)), ProductSelected)?.Show();
                }


            };

            llSearchView = view.FindViewById(Resource.Id.searchHolder);

            _searchView = view.FindViewById<EditText>(Resource.Id.searchInput);
            _searchView.AfterTextChanged += Search;
            _searchView.FocusChange += UpdateSearchPadding;

            txtNoInput = view.FindViewById<TextView>(Resource.Id.txtNoInput);

            SetVisibilityEmptyView(ViewStates.Gone);


            HasOptionsMenu = true;

            return view;
        }

        /// <summary>
        /// Runs only when the field gains focus while its top padding is above 16dp. The value
        /// animates from 1 to 0 over 300 ms, taking the top padding from 128dp (16 + 112) to 16dp
        /// and the side padding from 32dp to 16dp, with the bottom set to 0.
        /// </summary>
        void UpdateSearchPadding(object sender, View.FocusChangeEventArgs e)
        {
            var defaultTopPadding = this.Context.dpToPx(16);
            int defaultSidePadding = defaultTopPadding;
            var extraTopPadding = this.Context.dpToPx(112);
            var extraSidePadding = this.Context.dpToPx(16);
            bool isSearchElevated = llSearchView.PaddingTop > defaultTopPadding;
            if (!e.HasFocus || !isSearchElevated)
                return;

            var animator = Xamarin.NineOldAndroids.Animations.ValueAnimator.OfFloat(1, 0);
            animator.SetDuration(300);
            animator.Update += (o, args) =>
            {
                int topPadding = (int)(defaultTopPadding + (float)args.P0.AnimatedValue * extraTopPadding);
                int sidePadding = (int)(defaultSidePadding + (float)args.P0.AnimatedValue * extraSidePadding);
                llSearchView.SetPadding(sidePadding, topPadding, sidePadding, 0);
            };
            animator.Start();
        }

        void SetVisibilityEmptyView(ViewStates visibility)
        {
            btnEmptyView.Visibility = visibility;
            txtEmptyView.Visibility = visibility;
        }

        /// <summary>
        /// Queries need at least three characters; shorter text clears the filter, shows the
        /// no-input hint and hides the empty-view text and button. The query runs on the thread
        /// pool, and the continuation runs on the UI synchronization context so it can touch views.
        /// </summary>
        void Search(object sender, AfterTextChangedEventArgs afterTextChangedEventArgs)
        {
            string searchString = afterTextChangedEventArgs.Editable.ToString();
            if (_list.Adapter != null)
            {
                if (searchString.Length > 2)
                {
                    txtNoInput.Visibility = ViewStates.Gone;

                    Task.Run(() =>
                    {
                        return Models.MedicineDB.Product.ProductsForSearch(searchString);
                    }).ContinueWith(t =>
                    {
                        // If the text changed while the query ran, the result is dropped, so a
                        // slow, older query cannot overwrite the list for newer input.
                        if (searchString != _searchView.Text)
                            return;

                        // A faulted or cancelled query leaves the adapter unchanged, but the
                        // empty-view text and button are still shown.
                        if (t.Status == TaskStatus.RanToCompletion)
                        {
                            _mediPediaAdapter?.Filter(t.Result);
                        }

                        SetVisibilityEmptyView(ViewStates.Visible);

                        searchString = null;
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }
                else
                {
                    txtNoInput.Visibility = ViewStates.Visible;
                    SetVisibilityEmptyView(ViewStates.Gone);
                    _mediPediaAdapter?.ClearFilter();
                }
            }
        }

        /// <summary>
        /// When not adding, the detail screen is opened with the product guid under "MEDICINE_ID".
        /// It is started from the hosting activity with request code 0, so any result goes to that
        /// activity and not to this fragment.
        /// </summary>
        void ProductSelected(Models.MedicineDB.Product product)
        {
            if (FromMedicat)
            {
                AddMedicine(product.guid);
            }
            else
            {
                var intent = new Intent(Activity, typeof(MedicationDetailActivity));
                intent.PutExtra("MEDICINE_ID", product.guid);
                Activity.StartActivityForResult(intent, 0);
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            // Clearing the menu removes every options item while this fragment is shown.
            menu.Clear();
        }

        void MedicineRequestDialog()
        {
            // The current search text is passed along, so the request starts from what the user
            // typed.
            RequestMedicineDialogHelper.AddNewMedicineDialog(Activity, NewMedicineCreated, _searchView.Text);
        }

        /// <summary>
        /// With FromMedicat, the new product is placed in the static MyProductsFragment.newProduct
        /// and its id is returned as the result. Otherwise, unless AddToIntake is set, its detail
        /// screen is opened by user product id. Either way, the method then calls
        /// FinishAndPossibleStartIntakeActivity unconditionally.
        /// </summary>
        void NewMedicineCreated(ILocalUserProduct m)
        {
            if (FromMedicat)
            {
                MyProductsFragment.newProduct = m;
                var data = new Intent();
                data.PutExtra("keyResultData", m.Id);
                Activity.SetResult(Result.Ok, data);
                Activity.Finish();
            }
            else if (!AddToIntake)
            {
                var intent = new Intent(this.Context, typeof(MedicationDetailActivity));
                intent.PutExtra("USERPRODUCT_ID", m.Id);
                StartActivity(intent);
            };

            FinishAndPossibleStartIntakeActivity(m.Id);
        }

        void AddMedicine(string medicineId)
        {
            // The helper receives this fragment as listener, so the outcome arrives in
            // UserProductReplaced.
            new ReplaceUserProductHelper(Activity, this).AddOrReplace(medicineId);
        }

		private ContentModule triggeredModule = null;

		/// <summary>
		/// Stores the module whose activation text UserProductReplaced offers after a successful
		/// add.
		/// </summary>
		void UserProductOnAddedTriggeringProduct(ContentModule module)
        {
            triggeredModule = module;
		}

		/// <summary>
		/// A failed add does nothing and leaves the screen open. On success the product is
		/// published to MyProductsFragment.newProduct and the result is set to Ok before any dialog
		/// appears, so the caller sees Ok whichever button is chosen.
		/// </summary>
		public void UserProductReplaced(bool success, UserProduct userProduct)
		{
		    if (!success)
		        return;
		    MyProductsFragment.newProduct = userProduct;
			Activity.SetResult(Result.Ok);

            if (triggeredModule != null)
            {
                new AlertDialog.Builder(Activity)
                .SetTitle("SelmeTia")
                .SetMessage(triggeredModule.ActivationText)
                .SetNegativeButton(Android.Resource.String.Cancel, (sender, args) =>
                {
                    FinishAndPossibleStartIntakeActivity(userProduct.Id);
                })
                .SetPositiveButton(Android.Resource.String.Ok, (sender, args) =>
                {
                    // Accepting opens the module screen and finishes without result data or intake
                    // setup; cancelling takes the normal finish path.
                    var intent = new Intent(Activity, typeof(ContentModuleActivity));
                    intent.PutExtra("ModuleId", triggeredModule.Id);
                    Activity.StartActivity(intent);
                    Activity.Finish();
                })
                .Create()
                .Show();
            }
            else
            {
                FinishAndPossibleStartIntakeActivity(userProduct.Id);
            }
		}

        /// <summary>
        /// With AddToIntake, prescription setup starts for the user product and no result is set
        /// here. Otherwise the id is returned under "keyResultData". Both branches finish the
        /// hosting activity.
        /// </summary>
        void FinishAndPossibleStartIntakeActivity(string userProductId)
        {
            if (AddToIntake)
            {
                StartActivity(PrescriptionSetupActivity.NewIntent(Activity, ConstructorType.UserProduct, userProductId));
            }
            else
            {

                var data = new Intent();
                data.PutExtra("keyResultData", userProductId);
                Activity.SetResult(Result.Ok, data);
            }

            Activity.Finish();
        }
	}
}
