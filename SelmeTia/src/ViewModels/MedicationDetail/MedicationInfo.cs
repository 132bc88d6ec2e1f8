/*
 * Builds the medicine information block: a title and three label and value rows for brand or
 * company, form and strength, from either a catalogue product or a user product. The form and
 * strength rows get an empty label when their value is empty. Only the user-product version sets
 * CanEdit.
 */
using SelmeTia.Models.MedicineDB;
using SelmeTia.Models.UserDB;

namespace SelmeTia.ViewModels.MedicationDetail
{
	public class MedicationInfo
    {
        /// <summary>
        /// The factories leave Description empty when the matching value is empty.
        /// </summary>
        public class InfoItem
        {
            public string Description { get; set; }
            public string Content { get; set; }
        };

        public string Title { get; private set; }
        public InfoItem[] Items { get; private set; }
        public bool CanEdit { get; private set; } = false;

        public static MedicationInfo ForProduct(Product product)
        {
            return new MedicationInfo
            {
                Title = product.Title,
                Items = new[]
                {
                     new InfoItem {
                        // Brand picks the first row's label: an empty brand uses the company
                        // title, any other the brand title. The shown text is BrandLabelText in
                        // both cases.
                        Description = product.Brand.IsNullOrEmpty() ? MedicineResources.MedicineCompanyTitle : MedicineResources.MedicineBrandTitle,
                        Content = product.BrandLabelText,
                     },

                    new InfoItem {
                        Description = product.Form.IsNullOrEmpty() ? "" : MedicineResources.MedicineFormTitle,
                        Content = product.Form,
                    },

                    new InfoItem {
                        Description = product.Medicine.Strength.IsNullOrEmpty() ? "" : MedicineResources.MedicineDosageTitle,
                        Content = product.Medicine.Strength
                    },
                }
            };
        }

        /// <summary>
        /// Reads form and strength from the user product's own fields and allows editing.
        /// </summary>
        public static MedicationInfo ForProduct(ILocalUserProduct product)
        {
            return new MedicationInfo
            {
                Title = product.Title,
                Items = new[]
                {
                     new InfoItem {
                        // A missing linked product counts as having no brand, so the company title
                        // is used.
                        Description = product.Product?.Brand.IsNullOrEmpty() ?? true ? MedicineResources.MedicineCompanyTitle : MedicineResources.MedicineBrandTitle,
                        Content = product.BrandLabelText,
                     },

                    new InfoItem {
                        Description = product.Form.IsNullOrEmpty() ? "" : MedicineResources.MedicineFormTitle,
                        Content = product.Form,
                    },

                    new InfoItem {
                        Description = product.Strength.IsNullOrEmpty() ? "" : MedicineResources.MedicineDosageTitle,
                        Content = product.Strength
                    },
                },
                CanEdit = true
            };
        }
    }
}
