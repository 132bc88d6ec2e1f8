/*
 * Asks for a positive decimal amount and reports it through one of two callbacks, at most one of
 * which runs. The field starts from the dose written with a comma, and each edit updates the unit
 * label through the product. The positive button gets its handler only once the dialog is shown,
 * so an invalid entry can keep the dialog open with an error. A valid entry sets _answered, calls
 * _amountSelected and dismisses; any other dismissal calls _action from OnDismiss.
 */
using System;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using SelmeTia.Models.UserDB;
using DialogFragment = Android.Support.V4.App.DialogFragment;

namespace SelmeTia.Droid.Components.Intake.Dialogs
{
    /// <summary>
    /// The amount of a medicine taken (for example in a one-time intake). "Ok" hands the medicine and the amount to
    /// the callback; cancelling calls the cancel action.
    /// </summary>
    public class AmountSelectionDialog : DialogFragment
    {
        private readonly ILocalUserProduct _product;
        private readonly Action<ILocalUserProduct, float> _amountSelected;
        private readonly float _doseAmount;
        private readonly Action _action;
        private bool _answered;

        /// <summary>
        /// Used when the framework recreates the fragment. The product and callbacks are then null,
        /// the title falls back to the default, the dose shows as 0 and no callback runs.
        /// </summary>
        public AmountSelectionDialog()
        {
        }

        /// <param name="product">The medicine</param>
        /// <param name="amountSelected">Called with the medicine and the chosen amount</param>
        /// <param name="doseAmount">The amount shown first</param>
        /// <param name="action">Called when the dialog closes without an amount</param>
        public AmountSelectionDialog(ILocalUserProduct product, Action<ILocalUserProduct, float> amountSelected, float doseAmount = 1f, Action action = null)
        {
            _product = product;
            _amountSelected = amountSelected;
            _doseAmount = doseAmount;
            _action = action;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var layout = new LinearLayout(Activity) { Orientation = Orientation.Vertical };
            // The dose is written invariantly with at most two decimals and a comma for the point:
            // 1.5f becomes "1,5" and 1f becomes "1".
            var etAmount = new EditText(Activity)
            {
                InputType = InputTypes.ClassNumber | InputTypes.NumberFlagDecimal,
                Text = _doseAmount.ToString("0.##", CultureInfo.InvariantCulture).Replace('.', ',')
            };
            var txtUnit = new TextView(Activity) { Text = _product?.Unit(_doseAmount) ?? string.Empty };
            etAmount.TextChanged += (sender, args) =>
            {
                // Text that doesn't parse leaves the previous unit label in place.
                if (TryParse(etAmount.Text, out var amount))
                {
                    txtUnit.Text = _product?.Unit(amount) ?? string.Empty;
                }
            };
            layout.AddView(etAmount);
            layout.AddView(txtUnit);

            // The positive button gets a null listener here and its real handler in ShowEvent,
            // because a builder listener would close the dialog even on invalid input.
            var dialog = new Android.Support.V7.App.AlertDialog.Builder(Activity)
                .SetTitle(_product?.NicknameAdaptedTitle ?? "Hoeveelheid")
                .SetMessage("Hoeveel heeft u ingenomen?")
                .SetView(layout)
                .SetPositiveButton(Resource.String.ok, (EventHandler<DialogClickEventArgs>)null)
                .SetNegativeButton(Resource.String.cancel, (sender, args) => { })
                .Create();

            dialog.ShowEvent += (sender, args) =>
            {
                dialog.GetButton((int)DialogButtonType.Positive).Click += (s, e) =>
                {
                    // Zero and negative amounts are rejected along with unparseable text; "0,0"
                    // parses to 0 and shows the error.
                    if (!TryParse(etAmount.Text, out var amount) || amount <= 0)
                    {
                        etAmount.Error = "Vul een hoeveelheid groter dan 0 in";
                        return;
                    }

                    // Set before Dismiss so that OnDismiss does not also run the cancel action.
                    _answered = true;
                    _amountSelected?.Invoke(_product, amount);
                    dialog.Dismiss();
                };
            };

            return dialog;
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            // Covers the negative button, back and a touch outside alike; setting the flag keeps a
            // second dismissal from calling the action again.
            if (!_answered)
            {
                _answered = true;
                _action?.Invoke();
            }

            base.OnDismiss(dialog);
        }

        private static bool TryParse(string text, out float amount)
        {
            // Either separator is accepted, so "2,5" and "2.5" both give 2.5; null text gives null
            // here and parses as false.
            return float.TryParse(text?.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out amount);
        }
    }
}
