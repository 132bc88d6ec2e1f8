using System.Collections.Generic;
using System.Linq;
using Android.App;
using SelmeTia.Models.UserDB;
using MedicineDbProduct = SelmeTia.Models.MedicineDB.Product;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace SelmeTia.Droid.Helpers
{
    /// <summary>
    /// Adds a product of the medicine database to the user's medicines. When the user already has a medicine of
    /// the same kind, the user chooses to replace it (its schedule and stock stay) or to add the product as another
    /// medicine. The listener hears the outcome.
    /// </summary>
    public class ReplaceUserProductHelper
    {
        private readonly Activity _activity;
        private readonly IReplaceUserProductListener _listener;

        public ReplaceUserProductHelper(Activity activity, IReplaceUserProductListener listener)
        {
            _activity = activity;
            _listener = listener;
        }

        /// <param name="productGuid">The product (of the medicine database) to add</param>
        public void AddOrReplace(string productGuid)
        {
            // The first callback runs once the product is added. AskToReplace runs instead when
            // the user already has medicines of the same kind, and its answer goes back through
            // the delegate.
            UserProduct.AddUserProduct(productGuid, UserProductType.Product, (userProduct, result) =>
            {
                AnalyticsSDkHelper.Instance.LogMedicineAdd();
                // Adding a medicine changes the schedule, so the future history is dropped before
                // it is built again.
                IntakeHistoryController.InvalidateFutureHistory();
                IntakeHistoryController.UpdateHistory();
                _listener?.UserProductReplaced(true, userProduct);
            }, AskToReplace);
        }

        /// <summary>
        /// resultDelegate(null) adds the product as another medicine; resultDelegate(p) puts the
        /// product in the place of p.
        /// </summary>
        private void AskToReplace(List<UserProduct> userProducts, MedicineDbProduct product, UserProduct.PermissionResultDelegate resultDelegate)
        {
            var names = userProducts.Select(p => p.NicknameAdaptedTitle).ToList();
            var message = names.Count == 1
                ? $"U heeft {names[0]} al bij uw medicijnen. Wilt u dit medicijn vervangen door {product?.Title}? Uw innamemomenten en voorraad blijven dan bewaard."
                : $"U heeft al medicijnen van dezelfde soort als {product?.Title}. Wilt u er een vervangen?";

            var builder = new AlertDialog.Builder(_activity)
                .SetTitle("Medicijn vervangen")
                .SetMessage(message)
                .SetNeutralButton("Annuleren", (sender, args) => _listener?.UserProductReplaced(false, null))
                .SetNegativeButton("Nieuw toevoegen", (sender, args) => resultDelegate(null));

            builder.SetPositiveButton("Vervangen", (sender, args) =>
            {
                if (userProducts.Count == 1)
                {
                    resultDelegate(userProducts[0]);
                    return;
                }

                // With several candidates the user picks one; e.Which indexes names, which keeps
                // the order of userProducts.
                new AlertDialog.Builder(_activity)
                    .SetTitle("Welk medicijn vervangen?")
                    .SetItems(names.ToArray(), (s, e) => resultDelegate(userProducts[e.Which]))
                    .SetNegativeButton("Annuleren", (s, e) => _listener?.UserProductReplaced(false, null))
                    .Show();
            });

            // Not cancelable, so this dialog closes only through one of its three buttons.
            builder.SetCancelable(false).Show();
        }
    }
}
