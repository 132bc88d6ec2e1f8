/*
 * Loads all medicines from Medicine.TableQuery on a background task, starting at construction, and
 * raises MedicinesUpdated when the load finishes. Filter searches products by name, stores two
 * groupings of the results, then notifies Delegate. Instance is created at type initialization, so
 * loading starts then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelmeTia.Models.MedicineDB;
using Xamarin.Essentials;

namespace SelmeTia.Controllers
{
    public class MedipediaController : IMedipediaService
    {
        public List<IGrouping<string, Product>> GroupedFilteredMedicines { get; private set; }

        public List<IGrouping<string, Product>> FilteredMedicineList { get; private set; }
        public event Action MedicinesUpdated;
        public static readonly IMedipediaService Instance = new MedipediaController();

        public IMedipediaServiceDelegate Delegate { get; set; }

        public List<Medicine>Medicines { get; private set; }

        public MedipediaController()
        {
            Medicines = new List<Medicine>();
            ReloadList();
        }

        /// <summary>
        /// Matches names exactly, so this returns one group, or null when no medicine has that
        /// name.
        /// </summary>
        public static IGrouping<string,Medicine> GetGroupedMedicinesForName(string medicineName) => Medicine.TableQuery.Where(m => m.Name == medicineName).OrderBy(m => m.Name).ThenByDescending(m => m.Form).ThenBy(m => m.Strength).GroupBy(m => m.Name).FirstOrDefault();

        public void Filter(string byName)
        {
            var medicines = Product.ProductsForSearch(byName);

            // Groups are ordered by the Brand of the first product in each group, then by that
            // product's medicine name.
            FilteredMedicineList = medicines.GroupBy(p => p.Title).OrderBy(p => p.First().Brand).ThenBy(p => p.First().Medicine.Name).ThenByDescending(p => p.First().Brand.IsNullOrEmpty()).ToList();
            // No sorting here, so group order follows the order of the search results.
            var grouped = medicines.GroupBy(p => p.Medicine.Name).ToList();

            GroupedFilteredMedicines = grouped;
            // Both lists are assigned before this call, so the delegate sees consistent results.
            Delegate?.SearchResultsUpdated();
        }


        private void ReloadList()
        {
            Task.Run(() =>
           {
               // The whole list is swapped at once, so readers see the old list or the full sorted
               // one, never a partly filled list.
               Medicines = Medicine.TableQuery.OrderBy(m => m.Name).ThenByDescending(m => m.Form).ThenBy(m => m.Strength).ToList();
           }).ContinueOnSameThread(_ => MedicinesUpdated?.Invoke());
        }
    }
}
