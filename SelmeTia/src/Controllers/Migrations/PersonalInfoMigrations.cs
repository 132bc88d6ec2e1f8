using SelmeTia.Database;
using SelmeTia.Models;
using SelmeTia.Models.UserDB;
using SelmeTia.Models.UserDB.PersonalInfo;
using SelmeTia.Services;
using SelmeTia.State.App;
using System;
using System.Linq;

namespace SelmeTia.Controllers.Migrations
{
    /// <summary>
    /// Data migrated from the local database back to the remote personal info.
    /// The <see cref="PersonalInfoLocal"/> table is emptied and no data is
    /// stored there anymore.
    /// </summary>
    public static class PersonalInfoMigrations
    {
        const string LocalToAzureKey = "201901291511123_personalinfolocal to azure";

        public static void Skip() => KeyValueStore.SetValue(LocalToAzureKey, "newer install");

        /// <summary>
        /// Copies each field from the first PersonalInfoLocal row into PersonalInfo.Instance only
        /// where the instance has no value yet, saves, then empties the local table.
        /// </summary>
        public static void LocalToAzure()
        {
            if (!MigrationHelper.ShouldMigrate(LocalToAzureKey)) return;

            var pi = PersonalInfo.Instance;
            // A null UserDb gives a null piLocal here, so the migration is then recorded as "not
            // needed".
            var piLocal = DatabaseManager.UserDb?.Table<PersonalInfoLocal>()?.FirstOrDefault();

            // There was no old personal info object to transfer.
            if (piLocal == null)
            {
                KeyValueStore.SetValue(LocalToAzureKey, "not needed");
                return;
            }

            // Do not overwrite name if already filled in.
            pi.FirstName = pi.FirstName ?? piLocal.FirstName;
            pi.MiddleName = pi.MiddleName ?? piLocal.MiddleName;
            pi.LastName = pi.LastName ?? piLocal.LastName;


            // BirthDate is a value type, so "not filled in" is DateTime.MinValue rather than null.
            if (pi.BirthDate == DateTime.MinValue)
                pi.BirthDate = piLocal.BirthDate;

            pi.Email = pi.Email ?? piLocal.Email;
            pi.Street = pi.Street ?? piLocal.Street;
            pi.HouseNumber = pi.HouseNumber ?? piLocal.HouseNumber;
            pi.HouseNumberAddition = pi.HouseNumberAddition ?? piLocal.HouseNumberAddition;
            pi.Zipcode = pi.Zipcode ?? piLocal.Zipcode;
            pi.City = pi.City ?? piLocal.City;
            pi.InsuranceNumber = pi.InsuranceNumber ?? piLocal.InsuranceNumber;

            // Saved before the delete, so the local row is removed only after its data has been
            // handed to the remote personal info.
            pi.Save();

            // Deletes every row in the table, although only the first one was copied.
            DatabaseManager.UserDb.Execute("DELETE FROM " + nameof(PersonalInfoLocal));
            KeyValueStore.SetValue(LocalToAzureKey, "done");
        }
    }
}
