/*
 * Builds one dialog for entering an own medicine's name, strength and form. It is used to add a
 * medicine from a search text or a barcode, and to edit an existing own medicine. ShowDialog
 * creates the views in code, preselects the form, and takes over the Opslaan click once the dialog
 * is shown, so an empty name keeps the dialog open with an error. Only a valid entry reaches the
 * done callback, which each public method turns into a UserProduct.AddOwn call or an update and
 * save before reporting the product to its caller.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using SelmeTia.Models.UserDB;
using SelmeTia.Util;

namespace SelmeTia.Droid.Components.Medicine.Medipedia
{
    using AlertDialog = global::Android.Support.V7.App.AlertDialog;

    /// <summary>
    /// The user's own medicine, for one the medicine database doesn't know: its name, strength and form.
    /// </summary>
    public static class RequestMedicineDialogHelper
    {
        /// <summary>
        /// Adds an own medicine, starting from what the user searched for
        /// </summary>
        public static void AddNewMedicineDialog(Activity activity, Action<ILocalUserProduct> medicineCreated, string searchText)
        {
            ShowDialog(activity, "Eigen medicijn toevoegen", searchText, null, null, (name, strength, form) =>
            {
                // The search text only prefills the name box; the saved name is whatever the user
                // confirmed. No barcode is stored on this path.
                var userProduct = UserProduct.AddOwn(null, name, strength, null, null, form);
                medicineCreated?.Invoke(userProduct);
            });
        }

        /// <summary>
        /// Adds an own medicine; a medicine that was not found (not own input) is also recorded as a request for the
        /// medicine database in the user's audit log. A scanned barcode is kept with the medicine.
        /// </summary>
        public static void AddNewMedicineDialog(Activity activity, Action<ILocalUserProduct> medicineCreated, string barcode, bool isOwnMedication)
        {
            ShowDialog(activity, isOwnMedication ? "Eigen medicijn toevoegen" : "Medicijn niet gevonden", null, null, null, (name, strength, form) =>
            {
                var userProduct = UserProduct.AddOwn(barcode, name, strength, null, null, form);
                // Only the not-found path records an audit entry, stamped in UTC, before the
                // callback runs.
                if (!isOwnMedication)
                {
                    new AuditLogEntry
                    {
                        Date = DateTime.UtcNow,
                        Type = AuditLogType.RequestMedicine,
                        Party = "SelmeTia"
                    }.Save();
                }
                medicineCreated?.Invoke(userProduct);
            });
        }

        /// <summary>
        /// Changes the name, strength or form of an own medicine
        /// </summary>
        public static void ChangeMedicineDialog(Activity activity, Action<ILocalUserProduct> medicineChanged, ILocalUserProduct userProduct)
        {
            // A product that is not a UserProduct is still saved and reported, but none of the
            // entered values is written to it.
            var product = userProduct as UserProduct;
            // The name box starts with the own name and falls back to the general Name. Because
            // Name is read whenever the cast fails, userProduct must not be null.
            ShowDialog(activity, "Medicijn wijzigen", product?.OwnName ?? userProduct.Name, product?.OwnStrength, product?.OwnForm, (name, strength, form) =>
            {
                if (product != null)
                {
                    product.OwnName = name;
                    product.OwnStrength = strength;
                    product.SetFormType(form);
                }
                userProduct.Save();
                medicineChanged?.Invoke(userProduct);
            });
        }

        private static void ShowDialog(Activity activity, string title, string name, string strength, string form, Action<string, string, MedicineFormUnitType> done)
        {
            // The spinner lists forms in the order of AllPossibleFormUnitTypes, so a spinner
            // position is also an index into forms.
            var forms = MedicineFormUnitType.AllPossibleFormUnitTypes;

            var layout = new LinearLayout(activity) { Orientation = Orientation.Vertical };
            var etName = new EditText(activity) { Hint = "Naam", Text = name ?? string.Empty };
            var etStrength = new EditText(activity) { Hint = "Sterkte, bijvoorbeeld 500 mg", Text = strength ?? string.Empty };
            var spForm = new Spinner(activity)
            {
                Id = Resource.Id.spForm,
                Adapter = new ArrayAdapter<string>(activity, global::Android.Resource.Layout.SimpleSpinnerItem, forms.Select(f => f.Form).ToArray())
            };
            // A form found at index 2 preselects position 2; a null or unknown form selects the
            // first entry.
            var formIndex = Array.FindIndex(forms, f => f.Form == form);
            spForm.SetSelection(formIndex >= 0 ? formIndex : 0);
            layout.AddView(etName);
            layout.AddView(etStrength);
            layout.AddView(spForm);

            var dialog = new AlertDialog.Builder(activity)
                .SetTitle(title)
                .SetView(layout)
                .SetPositiveButton("Opslaan", (EventHandler<DialogClickEventArgs>)null)
                .SetNegativeButton("Annuleren", (sender, args) => { })
                .Create();

            // GetButton returns the dialog's buttons only after the dialog is shown, which is why
            // the click handler is attached here.
            dialog.SetOnShowListener(new ShowListener(() =>
            {
                // the dialog stays open until a name is given
                dialog.GetButton((int)DialogButtonType.Positive).Click += (sender, args) =>
                {
                    // Name and strength are trimmed, so "  Paracetamol " is saved as
                    // "Paracetamol", and a name of only spaces counts as empty.
                    var enteredName = etName.Text?.Trim();
                    if (string.IsNullOrEmpty(enteredName))
                    {
                        etName.Error = "Vul de naam van het medicijn in";
                        return;
                    }

                    var position = spForm.SelectedItemPosition;
                    // An out-of-range position, such as -1 when nothing is selected, falls back to
                    // the first form.
                    done(enteredName, etStrength.Text?.Trim(), forms[position >= 0 && position < forms.Length ? position : 0]);
                    // Dismissed here because the positive button's automatic dismissal was not
                    // used.
                    dialog.Dismiss();
                };
            }));
            dialog.Show();
        }

        /// <summary>
        /// The Java.Lang.Object base lets a C# action serve as an Android show listener.
        /// </summary>
        private class ShowListener : Java.Lang.Object, IDialogInterfaceOnShowListener
        {
            private readonly Action _shown;

            public ShowListener(Action shown)
            {
                _shown = shown;
            }

            public void OnShow(IDialogInterface dialog)
            {
                _shown();
            }
        }
    }
}
