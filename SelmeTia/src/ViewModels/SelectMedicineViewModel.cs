using SelmeTia.Models.UserDB;

namespace SelmeTia.ViewModels
{
    /// <summary>
    /// A user product in a list to choose from, with whether it is chosen and the amount chosen
    /// </summary>
    public class SelectMedicineViewModel
    {
        /// <summary>
        /// Product and Type are fixed here; Selected and Dose change while the user picks. Type
        /// defaults to Default.
        /// </summary>
        public SelectMedicineViewModel(UserProduct product, SelectMedicineViewModelType type = SelectMedicineViewModelType.Default)
        {
            Product = product;
            Type = type;
        }

        public UserProduct Product { get; }

        public SelectMedicineViewModelType Type { get; }

        public bool Selected { get; set; }

        /// <summary>
        /// A float, so part of a unit can be chosen, e.g. 0.5.
        /// </summary>
        public float Dose { get; set; }

        /// <summary>
        /// A line shown under the product; none when null
        /// </summary>
        public string SubTitle { get; set; }
    }
}
