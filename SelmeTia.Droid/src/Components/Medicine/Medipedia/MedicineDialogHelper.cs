using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;

namespace SelmeTia.Droid.Components.Medicine.Medipedia
{
    using Product = global::SelmeTia.Models.MedicineDB.Product;
    using Medicine = global::SelmeTia.Models.MedicineDB.Medicine;
    using AlertDialog = global::Android.Support.V7.App.AlertDialog;

    /// <summary>
    /// The choices between medicines of the medicine database: which medicine (name, strength and form), which of its
    /// products (brand), and the confirmation of a change of product.
    /// </summary>
    public static class MedicineDialogHelper
    {
        /// <summary>
        /// A list of the medicines; a medicine with one product chooses it, else its products are listed next.
        /// Null when there is nothing to choose.
        /// </summary>
        public static AlertDialog BuildProductsDialog(Context context, List<Medicine> medicines, Action<Product> productSelected)
        {
            // Nulls are dropped and the rest copied, so the index the dialog reports (args.Which)
            // points at the same medicine as its name in the list. Returns null on a null or empty
            // list, and callers must allow for that.
            medicines = medicines?.Where(m => m != null).ToList();
            if (medicines == null || medicines.Count == 0)
            {
                return null;
            }

            // Each row reads like "Ibuprofen 400 mg tablet". An empty part is left out.
            var names = medicines.Select(MedicineText).ToArray();

            return new AlertDialog.Builder(context)
                .SetTitle("Kies uw medicijn")
                .SetItems(names, (sender, args) =>
                {
                    var products = medicines[args.Which].Products;
                    // A single product is chosen straight away. With no products,
                    // BuildStrengthsDialog returns null and nothing more is shown.
                    if (products.Count == 1)
                    {
                        productSelected(products[0]);
                        return;
                    }

                    BuildStrengthsDialog(context, products, productSelected)?.Show();
                })
                .SetNegativeButton("Annuleren", (sender, args) => { })
                .Create();
        }

        /// <summary>
        /// A list of the products (brands and makers) of a medicine. Null when there is nothing to choose.
        /// </summary>
        public static AlertDialog BuildStrengthsDialog(Context context, List<Product> products, Action<Product> productSelected)
        {
            products = products?.Where(p => p != null).ToList();
            if (products == null || products.Count == 0)
            {
                return null;
            }

            // A product with a medicine reads "brand - name strength form". Without one, it shows
            // the brand only.
            var names = products.Select(p => p.Medicine == null ? p.BrandLabelText : $"{p.BrandLabelText} - {MedicineText(p.Medicine)}").ToArray();

            return new AlertDialog.Builder(context)
                .SetTitle("Kies de juiste variant")
                .SetItems(names, (sender, args) => productSelected(products[args.Which]))
                .SetNegativeButton("Annuleren", (sender, args) => { })
                .Create();
        }

        /// <summary>
        /// Asks whether the user's medicine (oldProduct) becomes newProduct
        /// </summary>
        public static AlertDialog BuildConfirmationDialog(Context context, Product oldProduct, Product newProduct, Action<Product> confirmed)
        {
            // With no old product, the message falls back to a general phrase.
            var oldName = oldProduct == null ? "uw medicijn" : $"{oldProduct.Title} ({oldProduct.Medicine?.Strength})";
            var newName = $"{newProduct.Title} ({newProduct.Medicine?.Strength})";

            return new AlertDialog.Builder(context)
                .SetTitle("Medicijn wijzigen")
                .SetMessage($"Wilt u {oldName} wijzigen in {newName}? Uw innamemomenten en voorraad blijven bewaard.")
                .SetPositiveButton("Wijzigen", (sender, args) => confirmed(newProduct))
                .SetNegativeButton("Annuleren", (sender, args) => { })
                .Create();
        }

        /// <summary>
        /// Joins name, strength and form with single spaces and skips null or blank parts. For
        /// example "Paracetamol", null, "tablet" gives "Paracetamol tablet".
        /// </summary>
        private static string MedicineText(Medicine medicine)
        {
            return string.Join(" ", new[] { medicine.Name, medicine.Strength, medicine.Form }.Where(s => !string.IsNullOrWhiteSpace(s)));
        }
    }
}
