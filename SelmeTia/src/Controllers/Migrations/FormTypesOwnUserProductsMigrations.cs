/*
 * Converts the stored form of each user product of type Own to the newer form type, leaving other
 * products as they are. Skip marks the KeyValueStore key "newer install", and Migrate marks it
 * "done" after the loop.
 */
using SelmeTia.Models.UserDB;
using System;
using SelmeTia.Util;

namespace SelmeTia.Controllers.Migrations
{
    public class FormTypesOwnUserProductsMigrations
    {
        private static string MigrationKey = "201902181336068_new forms for usermedicines";
        public static void Skip()
        {
            KeyValueStore.SetValue(MigrationKey, "newer install");
        }

        public static void Migrate()
        {
            
            if (!MigrationHelper.ShouldMigrate(MigrationKey))
                return;

            foreach (UserProduct userProduct in UserProduct.GetAll())
            {
                if (userProduct.Type == UserProductType.Own)
                    userProduct.SetFormType(MedicineFormUnitType.OldFormToNewType(userProduct.Form));
            }

            KeyValueStore.SetValue(MigrationKey, "done");
        }
    }
}
