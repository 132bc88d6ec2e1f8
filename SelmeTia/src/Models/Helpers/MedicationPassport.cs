/*
 * Builds a medication passport for JSON serialization from the stored user products. The
 * constructor records the patient's email and language code. It then turns every product returned
 * by UserProduct.GetAll into a PassportProduct, whose quantity is the remaining-stock text from a
 * StockController. The JsonProperty names set the JSON keys.
 */
using System.Collections.Generic;
using SelmeTia.Models.UserDB;
using Newtonsoft.Json;

namespace SelmeTia.Models.Helpers
{
    public class MedicationPassport
    {
        [JsonProperty(PropertyName = "patient")]
        public PassportPatient Patient { get; set; }

        /// <summary>
        /// Newtonsoft includes this private property in serialization because it carries
        /// JsonProperty, so the list appears under "medicines".
        /// </summary>
        [JsonProperty(PropertyName = "medicines")]
        private List<PassportProduct> Products { get; set; }

        /// <summary>
        /// Display names follow the order of LanguageEnum (nl, en, fr, es), so the entry at an
        /// index matches the enum member at that position.
        /// </summary>
        public static string[] Languages => new string[] {
            AppResources.MedicationPassportDutch,
            AppResources.MedicationPassportEnglish,
            AppResources.MedicationPassportFrench,
            AppResources.MedicationPassportSpanish
        };

        public MedicationPassport(string comment, string email, LanguageEnum language)
        {
            // Language holds the enum member's name, so LanguageEnum.fr gives "fr".
            Patient = new PassportPatient
            {
                Email = email,
                Language = language.ToString()
            };

            List<UserProduct> products = UserProduct.GetAll();
            Products = new List<PassportProduct>();
            foreach (UserProduct product in products)
            {
                Products.Add(new PassportProduct(product));
            }
        }

        public class PassportPatient
        {
            [JsonProperty(PropertyName = "email")]
            public string Email { get; set; }
            [JsonProperty(PropertyName = "language")]
            public string Language { get; set; }
        }

        public class PassportProduct
        {
            [JsonProperty(PropertyName = "medicine")]
            public string Name { get; set; }
            [JsonProperty(PropertyName = "genericName")]
            public string GenericName { get; set; }
            [JsonProperty(PropertyName = "dosage")]
            public string Strength { get; set; }
            [JsonProperty(PropertyName = "quantity")]
            public string Quantity { get; set; }

            public PassportProduct(UserProduct userProduct)
            {
                // The brand label becomes the medicine name, while the product's own Name becomes
                // the generic name.
                Name = userProduct.BrandLabelText;
                GenericName = userProduct.Name;
                Strength = userProduct.Strength;
                SelmeTia.Controllers.StockController _stockController = new SelmeTia.Controllers.StockController(userProduct);
                // Reading Result blocks construction until the remaining-stock text is ready.
                Quantity = _stockController.RemainingStockTimeString().Result;
            }
        }

        public enum LanguageEnum
        {
            nl,
            en,
            fr,
            es,
        }
    }
}
