/*
 * Feeds a RecyclerView with medicine rows from one of two sources: a list of selectable medicines
 * or an overview model of stock medicines. Whichever constructor ran decides which source Bind and
 * GetItemCount read. Each row is handled by MedicineItemViewHolder, which finds its views once and
 * wires clicks according to what the inflated layout contains. Selectable layouts report checkbox
 * changes to SelectionToggled, which updates the list and raises MedicineToggled. Other layouts
 * open the stock, detail or prescription-setup screen for the row's bound medicine.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Medicine.Activities;
using SelmeTia.Droid.Components.Medicine.Detail;
using SelmeTia.Models.UserDB;
using SelmeTia.ViewModels;
using Grantland.Widget;
using SelmeTia.Droid.Components.Generic.Abstracts;
using Android.Widget;
using System.Linq;
using SelmeTia.ViewModels.MedicationOverview;
using SelmeTia.Services;
using SelmeTia.Droid.Helpers;
using SelmeTia.Droid.Components.Intake.Activities;
using Xamarin.Essentials;
using Refit;

namespace SelmeTia.Droid.Components.Medicine
{
    public class MedicationOverviewPopulator : Populator
    {
        private MedicationOverviewViewModel _model;

        private List<SelectMedicineViewModel> medicines;

        private FragmentActivity _activity;

        private int _resourceId;

        private bool _selector;
        private string _intakeId;

        /// <summary>
        /// Raised only when a selection actually changes, with the adapter position and the new
        /// checked state.
        /// </summary>
        public Action<(int Id, bool Toggled)> MedicineToggled;
        /// <summary>
        /// Receives the adapter position of a clicked stock-type row. Its value is handed to each
        /// holder when that holder is inflated, so it must be assigned before rows are created.
        /// </summary>
        public Action<int> MedicineClicked;

        public class MedicineItemViewHolder : RecyclerView.ViewHolder
        {
            AutofitTextView tvPieces;
            TextView tvType;
            TextView tvMedName;
            TextView tvProductName;
            TextView txtMedicineCode;
            TextView txtExtraInfo;
            CheckBox cbMedicine;
            SelectMedicineViewModelType type;
            View llDivider;
            View view;
            bool selector;
            FragmentActivity activity;
            string intakeId;
            SelmeTia.ViewModels.MedicationOverview.Medicine medicine;
            public MedicineItemViewHolder(View view, bool selector, FragmentActivity activity, string intakeId, Action<(int, bool)> selectionToggled, Action<int> medicineClicked) : base(view)
            {
                tvPieces = view.FindViewById<AutofitTextView>(Resource.Id.txt_product_pieces);
                tvType = view.FindViewById<TextView>(Resource.Id.txtType);
                tvMedName = view.FindViewById<TextView>(Resource.Id.txtMedName);
                tvProductName = view.FindViewById<TextView>(Resource.Id.txtProductName);
                llDivider = view.FindViewById(Resource.Id.llDivider);
                txtMedicineCode = view.FindViewById<TextView>(Resource.Id.txtMedicineCode);
                cbMedicine = view.FindViewById<CheckBox>(Resource.Id.cbMedicine);
                txtExtraInfo = view.FindViewById<TextView>(Resource.Id.txtExtraInfo);
                this.selector = selector;
                this.view = view;
                this.activity = activity;
                this.intakeId = intakeId;

                // A checkbox in the layout marks a selectable row: the checkbox and row clicks are
                // wired here and the method returns early, so stock and prescribe areas are not
                // wired for this layout.
                if (cbMedicine != null)
                {
                    cbMedicine.CheckedChange += (sender, args) =>
                    {
                        // AdapterPosition is read when the event fires, so it reflects the row's
                        // current place in the list rather than its place at construction.
                        selectionToggled?.Invoke((AdapterPosition, args.IsChecked));
                    };

                    view.Click += (a, b) =>
                    {
                        if (type == SelectMedicineViewModelType.Stock)
                        {
                            medicineClicked?.Invoke(AdapterPosition);
                        }
                        else
                        {
                            // Toggling the checkbox raises CheckedChange above, so a row click
                            // goes through the same selection path as tapping the box.
                            cbMedicine.Checked = !cbMedicine.Checked;
                        }
                    };
                    return;
                }

                LinearLayout llStock = view.FindViewById<LinearLayout>(Resource.Id.llStock);

                if (llStock != null)
                {
                    llStock.Click += OnStockClick;
                }

                LinearLayout llPrescribe = view.FindViewById<LinearLayout>(Resource.Id.llPrescribe);

                if (llPrescribe != null)
                {
                    llPrescribe.Click += OnMedicineClick;
                }

            }

            public void OnBind(SelectMedicineViewModel medicine, FragmentActivity activity, bool last)
            {
                // Stored so the row click handler can tell stock rows from selectable ones.
                type = medicine.Type;
                llDivider.Visibility = last ? ViewStates.Gone : ViewStates.Visible;
                BitmapHelpers.SetMedicineCodeColor(txtMedicineCode, (medicine.Product.Color));
                txtMedicineCode.Text = !medicine.Product.Title.IsNullOrEmpty() ? medicine.Product.Title.UnicodeSafeSubstring(0, 1) : "";
                tvProductName.SetPadding(0, 0, 0, 0);
                if (tvType != null)
                {
                    tvType.Text = medicine.Product.UnitAbbreviation;
                }

                tvMedName.Text = medicine.Product.NicknameAdaptedTitle;
                tvProductName.Text = medicine.Product.NicknameAdaptedSubTitle + ", " + medicine.Product.Strength;
                // Setting Checked fires CheckedChange, but SelectionToggled returns early because
                // the stored Selected already equals the new state, so binding raises no
                // MedicineToggled.
                cbMedicine.Checked = medicine.Selected;
                // The extra info line collapses when there is no subtitle.
                txtExtraInfo.Visibility = medicine.SubTitle == null ? ViewStates.Gone : ViewStates.Visible;
                txtExtraInfo.Text = medicine.SubTitle;
            }

            public void OnBind(SelmeTia.ViewModels.MedicationOverview.Medicine medicine, FragmentActivity activity, bool last)
            {
                if (last)
                {
                    llDivider.Visibility = ViewStates.Gone;
                }
                else
                {
                    llDivider.Visibility = ViewStates.Visible;
                }

                BitmapHelpers.SetMedicineCodeColor(txtMedicineCode, medicine.Color);
                // The code badge shows the title's first character, or stays empty when the title
                // is missing.
                txtMedicineCode.Text = !medicine.Title.IsNullOrEmpty() ? medicine.Title.UnicodeSafeSubstring(0, 1) : "";
                tvProductName.SetPadding(0, 0, 0, 0);
                if (tvType != null)
                {
                    tvType.Text = medicine.StockLabel;
                }

                tvMedName.Text = medicine.Title;
                tvProductName.Text = medicine.SubtitleLeft;

                // Subtitle parts are joined with a comma: left "Tablet" and right "500 mg" give
                // "Tablet, 500 mg".
                if (!medicine.SubtitleLeft.IsNullOrEmpty())
                {
                    tvProductName.Text += ", ";
                }

                if (!medicine.SubtitleRight.IsNullOrEmpty())
                {
                    tvProductName.Text += medicine.SubtitleRight;
                }

                if (tvPieces != null)
                {

                    tvPieces.Text = medicine.StockCount;
                    // Both the pieces count and the name turn red when the medicine does not have
                    // enough left.
                    Android.Graphics.Color color = medicine.HasEnoughLeft ? Android.Graphics.Color.Black : Android.Graphics.Color.Red;
                    tvPieces.SetTextColor(color);
                    tvMedName.SetTextColor(color);
                }

                // Kept for the click handlers; OnMedicineClick does nothing until a medicine has
                // been bound.
                this.medicine = medicine;
            }

            void OnMedicineClick(object o, EventArgs e)
            {
                if (medicine == null)
                    return;
                // In selector mode the row starts prescription setup for this user product and
                // closes the current screen. Otherwise it opens the detail screen for a result
                // with request code 2.
                if (selector)
                {
                    activity.StartActivity(PrescriptionSetupActivity.NewIntent(activity, ConstructorType.ByUserProductId, medicine.UserProduct.Id, null));
                    activity.Finish();
                }
                else
                {
                    Intent medicationIntent = new Intent(activity, typeof(MedicationDetailActivity));
                    UserProduct medicineProduct = medicine.UserProduct;

                    // The catalog product guid is sent only when a product is attached; the user
                    // product id is always sent.
                    if (medicineProduct.Product != null)
                    {
                        medicationIntent.PutExtra("MEDICINE_ID", medicineProduct.Product.guid);
                    }

                    medicationIntent.PutExtra("USERPRODUCT_ID", (medicineProduct.Id));
                    activity.StartActivityForResult(medicationIntent, 2);
                }
            }

            /// <summary>
            /// Opens the stock screen for the bound user product, expecting a result under request
            /// code 14.
            /// </summary>
            void OnStockClick(object o, EventArgs e)
            {
                Intent medicationIntent = new Intent(activity, typeof(Activities.ProductStockActivity));
                medicationIntent.PutExtra("USERPRODUCT_ID", medicine.UserProductId);
                activity.StartActivityForResult(medicationIntent, 14);
            }
        }

        public MedicationOverviewPopulator(List<SelectMedicineViewModel> model, FragmentActivity activity, int resourceId, bool selector, string intakeId = null)
        {
            medicines = model;
            _activity = activity;
            _resourceId = resourceId;
            _selector = selector;
            _intakeId = intakeId;
        }

        public MedicationOverviewPopulator(MedicationOverviewViewModel model, FragmentActivity activity, int resourceId, bool selector, string intakeId)
        {
            _model = model;
            _activity = activity;
            _resourceId = resourceId;
            _selector = selector;
            _intakeId = intakeId;
        }

        /// <summary>
        /// The overview model is used whenever it was supplied. The last flag is true only for the
        /// final row: with five items, position 4 gives 5 == 4 + 1, which hides that row's divider.
        /// </summary>
        public override void Bind(RecyclerView.ViewHolder holder, int position)
        {
            if (_model != null)
            {
                (holder as MedicineItemViewHolder)?.OnBind(_model.Medicines.ElementAt(position), _activity, GetItemCount() == position + 1);
            }
            else
            {
                (holder as MedicineItemViewHolder)?.OnBind(medicines.ElementAt(position), _activity, GetItemCount() == position + 1);
            }
        }

        public override RecyclerView.ViewHolder InflateViewHolder(ViewGroup parent, int viewType)
        {
            // SelectionToggled is passed as a method, so it reads MedicineToggled at event time.
            // MedicineClicked, by contrast, is passed as its current delegate value.
            return new MedicineItemViewHolder(LayoutInflater.From(parent.Context).Inflate(_resourceId, parent, false), _selector, _activity, _intakeId, SelectionToggled, MedicineClicked);
        }

        private void SelectionToggled((int position, bool newState) action)
        {
            var position = action.position;
            var state = action.newState;

            // Ignores a toggle when rows come from the overview model (no list), when the holder
            // has no position (-1), or when the state is unchanged, which filters out the echo
            // from binding.
            if (medicines == null || position < 0 || medicines[position].Selected == state)
                return;

            medicines[position].Selected = state;
            MedicineToggled?.Invoke(action);
        }

        public override int GetItemCount()
        {
            // Counts the overview model's medicines when present, otherwise the list's.
            return _model?.Medicines.Count ?? medicines.Count;
        }

        public override void Refresh()
        {
        }
    }
}
