/*
 * Renders a schedule moment row in four layout variants that share this one holder: plain,
 * selectable with a checkbox, with an editable amount and unit, and with a summary line. The
 * constructor finds optional views that the inflated layout may or may not contain and wires their
 * handlers once. OnBind fills the common title, time and tap action, then the extra views
 * according to the item's subtype. _settingViewValues is raised during binding so amount text
 * written by OnBind does not flow back into the model, and the selection callback is detached
 * while the checkbox is set.
 */
using System;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using SelmeTia.ViewModels.ViewModelItems;
using static SelmeTia.Droid.Components.Generic.Abstracts.SelmeTiaViewExtensions;

namespace SelmeTia.Droid.Components.Generic.ViewHolders
{
    public class MomentViewHolder : Adapters.AbstractViewHolder
    {
        private IconTextViewHolder TitleViewHolder;
        private TextViewHolder TimeViewHolder;
        private Action _itemTapAction;

        public static Adapters.AbstractViewHolder CreateViewHolder(Context context, ViewGroup parent)
        {
            View itemView = LayoutInflater.From(context).Inflate(Resource.Layout.pharmaself_moment_item, parent, false);
            return new MomentViewHolder(itemView);
        }

        public static Adapters.AbstractViewHolder CreateViewHolderSelectable(Context context, ViewGroup parent)
        {
            View itemView = LayoutInflater.From(context).Inflate(Resource.Layout.pharmaself_selectable_moment_item, parent, false);
            return new MomentViewHolder(itemView);
        }

        public static Adapters.AbstractViewHolder CreateViewHolderSetAmounts(Context context, ViewGroup parent)
        {
            View itemView = LayoutInflater.From(context).Inflate(Resource.Layout.pharmaselfsetamounts_moment_item, parent, false);
            return new MomentViewHolder(itemView);
        }

        public static Adapters.AbstractViewHolder CreateViewHolderWithSummary(Context context, ViewGroup parent)
        {
            View itemView = LayoutInflater.From(context).Inflate(Resource.Layout.medicationschedule_statistics_moment_item, parent, false);
            return new MomentViewHolder(itemView);
        }

        private MomentViewHolder(View itemView) : base(itemView)
        {
            // The whole row reacts to taps; the action is read at click time, so rebinding swaps
            // it.
            itemView.Click += (sender, args) => _itemTapAction?.Invoke();

            TitleViewHolder = new IconTextViewHolder(itemView.FindViewById(Resource.Id.IconText), false);
            TimeViewHolder = new TextViewHolder(itemView.FindViewById(Resource.Id.TimeTextView));

            checkbox = itemView.FindViewById<CheckBox>(Resource.Id.CheckBox);
            // Views absent from the chosen layout come back null, so the checkbox and amount
            // wiring happen only for layouts that have them.
            if (checkbox != null)
            {
                cbRegion = itemView.FindViewById(Resource.Id.CheckBoxRegion);
                if (cbRegion != null)
                {
                    cbRegion.Click += (sender, e) => {
                        // Tapping the surrounding region toggles the checkbox, which then raises
                        // CheckedChange and the selection callback as a direct tap would.
                        checkbox.Checked = !checkbox.Checked;
                    };
                }

                checkbox.CheckedChange += (sender, args) => _itemSelectionTapped?.Invoke();
            }

            etAmount = itemView.FindViewById<EditText>(Resource.Id.etAmount);
            txtUnit = itemView.FindViewById<TextView>(Resource.Id.txtUnit);
            if (etAmount != null)
            {
                InitEditAmountField();
            }

            txtSummary = itemView.FindViewById<TextView>(Resource.Id.txtIntakeSummary);
        }

        private CheckBox checkbox;
        private View cbRegion;
        private Action _itemSelectionTapped;
        private MomentViewModelSetAmounts _setAmounts;
        private EditText etAmount;
        private TextView txtUnit;
        private TextView txtSummary;

        bool _settingViewValues;

        public override View OnBind(object item)
        {
            if (!(item is MomentViewModel viewModel))
                throw new NotSupportedException($"object type {item.GetType().Name} is not supported by AbstractViewHolder");

            _settingViewValues = true;

            TitleViewHolder.OnBind(viewModel.Title);
            TimeViewHolder.OnBind(viewModel.Time);
            _itemTapAction = viewModel.ItemTapAction;

            // checkbox is used without a null check here, so a selectable item must be bound to a
            // holder whose layout has a CheckBox.
            if (item is MomentViewModelSelectable selectableViewModel)
            {
                // Dropping the callback before setting Checked keeps the programmatic change from
                // being reported as a user selection.
                _itemSelectionTapped = null;
                checkbox.Checked = selectableViewModel.Selected;
                _itemSelectionTapped = selectableViewModel.ItemSelectionTapped;
            }

            if (item is MomentViewModelSetAmounts setAmountViewModel)
            {
                etAmount.Text = setAmountViewModel.Amount.ToString();
                txtUnit.Text = setAmountViewModel.Unit;
                _setAmounts = setAmountViewModel;
                if (setAmountViewModel.MaxDigits.HasValue)
                {
                    // The length filter caps the characters typed, so MaxDigits 3 accepts "125"
                    // but not "1250".
                    var inputLengthFilter = new InputFilterLengthFilter(setAmountViewModel.MaxDigits.Value);
                    etAmount.SetFilters(new IInputFilter[] { inputLengthFilter });
                }
                else
                {
                    // An empty filter array removes any length limit left from the item this
                    // recycled view showed before.
                    etAmount.SetFilters(new IInputFilter[0]);
                }
            }

            if (item is MomentViewModelWithSummary summaryViewModel)
            {
                txtSummary.Text = summaryViewModel.Summary;
            }

            _settingViewValues = false;

            return View;
        }

        private void InitEditAmountField()
        {
            etAmount.AddDecimalTextWatcher();

            // Ignores text set during OnBind and text that does not parse as a number; otherwise
            // stores the amount rounded to two decimals, so 1.337 becomes 1.34.
            etAmount.TextChanged += delegate (object sender, TextChangedEventArgs args)
            {
                if (_settingViewValues)
                    return;

                if (!etAmount.TryGetDoubleValue(out double amount))
                    return;

                if(_setAmounts != null)
                    _setAmounts.Amount = (float)Math.Round(amount, 2);
            };

            etAmount.FocusChange += (object sender, View.FocusChangeEventArgs args) => {
                if (args.HasFocus)
                {
                    // On focus, a value that reads "0" once spaces, dots and commas are trimmed
                    // from its ends, such as "0." or " 0 ", is cleared and the soft keyboard
                    // requested; "0.0" stays, since only the ends are trimmed.
                    if(etAmount.Text.Trim(' ', '.', ',') == "0")
                    {
                        etAmount.Text = "";
                        var imm = (InputMethodManager)etAmount.Context.GetSystemService(Context.InputMethodService);
                        imm.ShowSoftInput(etAmount, ShowFlags.Implicit);
                    }
                }
                else
                {
                    // On losing focus, an empty or blank field is set back to "0".
                    if (etAmount.Text.IsNullOrWhiteSpace())
                        etAmount.Text = "0";
                }
            };
        }
    }
}
