/*
 * Copies the medicine tables of the old single database into the medicine database one table at a
 * time. Each table is read with the medicine database's own mapping, and all its rows are written
 * in one transaction, where a row whose key already exists replaces it. Tables the old database
 * lacks are skipped.
 */
using System;
using System.Linq;
using SelmeTia.Models.MedicineDB;
using SQLite;

namespace SelmeTia.Database
{
    public delegate void MigrationUpdate(double progress);

    public delegate void MigrationComplete();

    /// <summary>
    /// Moves the medicine data of the app's old single database into the medicine database
    /// </summary>
    public static class Migration
    {
        private static readonly Type[] MedicineTables = { typeof(Medicine), typeof(Product), typeof(Article), typeof(Barcode), typeof(Media) };

        public static void MigrateOldDatabase(SQLiteConnection oldDb, MigrationUpdate update, MigrationComplete complete)
        {
            var medicineDb = DatabaseManager.MedicineDb;
            for (var i = 0; i < MedicineTables.Length; i++)
            {
                var mapping = medicineDb.GetMapping(MedicineTables[i]);
                if (oldDb.GetTableInfo(mapping.TableName).Any())
                {
                    var rows = oldDb.Query(mapping, $"SELECT * FROM \"{mapping.TableName}\"");
                    lock (DatabaseManager.MedicineDbLocker)
                        medicineDb.RunInTransaction(() => rows.ForEach(row => medicineDb.InsertOrReplace(row, MedicineTables[i])));
                }
                // Progress counts tables, skipped ones too: after the second of five it reports
                // 0.4.
                update?.Invoke((i + 1) / (double)MedicineTables.Length);
            }
            complete?.Invoke();
        }
    }
}
