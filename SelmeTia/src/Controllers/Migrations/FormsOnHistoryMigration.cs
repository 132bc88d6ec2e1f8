/*
 * Re-applies the product on intake history entries once, under its own KeyValueStore key, which is
 * marked "done" after the loop.
 */
using SelmeTia.Models.UserDB;
using System;

namespace SelmeTia.Controllers.Migrations
{
    public class FormsOnHistoryMigration
    {
        private static string MigrationKey = "20190311_FormsOnHistoryMigration";
        public static void Skip()
        {
            KeyValueStore.SetValue(MigrationKey, "newer install");
        }

        public static void Migrate()
        {

            if (!MigrationHelper.ShouldMigrate(MigrationKey))
                return;

            foreach (var historyMoment in IntakeHistoryProduct.GetAll())
            {
                // The UserProduct child is loaded first so that Product is filled. Only own
                // products or products with a medicine are set again, and the ?. checks skip
                // entries with no product.
                historyMoment.LoadChild(IntakeHistoryProductTable.Child.UserProduct);
                if(historyMoment.Product?.Type == UserProductType.Own || historyMoment.Product?.Product?.Medicine != null)
                    historyMoment.SetProduct(historyMoment.Product);
            }

            KeyValueStore.SetValue(MigrationKey, "done");
        }
    }
}
