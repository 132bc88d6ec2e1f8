/*
 * Moves each user product's recorded start and end dates into the front of its note, gated by
 * MigrationHelper.ShouldMigrate on one key. Migrate builds the text from the version and today's
 * UTC date, then writes "done" to the key after the loop; Skip writes "newer install" to the key
 * without touching any product.
 */
using System;
using SelmeTia.Models.UserDB;

namespace SelmeTia.Controllers.Migrations
{
    public class OldStartAndEndDateToNotesMigration
    {
        const string MigrationKey = "20192903_old start and end date to notes";
        public static void Skip() => KeyValueStore.SetValue(MigrationKey, "newer install");
        public static void Migrate(string versionNumber)
        {
	        if (!MigrationHelper.ShouldMigrate(MigrationKey)) return;
            var userProducts = UserProduct.GetAll();
            foreach (var userProduct in userProducts)
            {
                // DateTime.MinValue counts as no date set.
                var hasStartDate = (userProduct.StartDate != DateTime.MinValue);
                var hasEndDate = (userProduct.EndDate != DateTime.MinValue);

                if (hasStartDate || hasEndDate)
                {
                    // With version "2.1", the header gets "2.1" and today's date as, say,
                    // "05-03-2019".
                    var addToNote = string.Format(AppResources.StartStopDateRemovalMigrationExplanation, versionNumber, DateTime.Now.ToUniversalTime().ToString("dd-MM-yyyy")) + "\n\n";

                    if (hasStartDate)
                        addToNote += string.Format(AppResources.StartStopDateRemovalMigrationStartDate, userProduct.StartDate.ToUniversalTime().ToString("dd-MM-yyyy")) + "\n"; 


                    if (hasEndDate)
                        addToNote += string.Format(AppResources.StartStopDateRemovalMigrationEndDate, userProduct.EndDate.ToUniversalTime().ToString("dd-MM-yyyy")) + "\n";

					// The extra blank line separates the added text from the existing note.
					addToNote += "\n";

                    userProduct.Note = addToNote + userProduct.Note;
                    userProduct.Save();
                }
            }

	        KeyValueStore.SetValue(MigrationKey, "done");
        }
    }
    
}
