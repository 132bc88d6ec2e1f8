using System.Collections.Generic;
using System.Linq;
using SelmeTia.Models.UserDB;

namespace SelmeTia.ViewModels
{
    /// <summary>
    ///     The first page of the order wizard: the user's medicines to tick and a free text for other (self-care) products.
    /// </summary>
    public class MedicineSelectionPage
    {
        public List<SelectMedicineViewModel> Medicines { get; } = new List<SelectMedicineViewModel>();

        public string Comment { get; set; }

        public IEnumerable<SelectMedicineViewModel> SelectedMedicines => Medicines.Where(m => m.Selected);

        /// <summary>
        ///     Adds the user's medicines that are not in the list yet; those added while ordering are selected at once.
        /// </summary>
        public void Update(bool selectNew)
        {
            // The list is sorted by NicknameAdaptedTitle. Existing entries keep their place and
            // new ones are appended in that order.
            var userProducts = UserProduct.GetAll().OrderBy(p => p.NicknameAdaptedTitle).ToList();

            // Medicines that no longer exist are dropped; the rest keep their Selected state.
            Medicines.RemoveAll(m => userProducts.All(p => p.Id != m.Product.Id));

            foreach (var product in userProducts)
            {
                if (Medicines.All(m => m.Product.Id != product.Id))
                {
                    // Only medicines new to the list take selectNew.
                    Medicines.Add(new SelectMedicineViewModel(product) { Selected = selectNew });
                }
            }
        }
    }
}
