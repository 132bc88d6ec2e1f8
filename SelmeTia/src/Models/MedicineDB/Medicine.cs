using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelmeTia.Models.MedicineDB
{
    public class Medicine : Base<Medicine>
    {
        public Medicine()
        {
            // An empty JSON array, so OwnMediaItems gives an empty list for a new medicine.
            mediaJson = "[]";
        }
        
        [PrimaryKey]
        [JsonProperty(PropertyName = "_id")]
        public virtual string guid { get; set; }
    
        /* UPB name for medicine */
        [Indexed]
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /* Dosering medicin, bv 500 mg in Paracetamol-methylthionine chloride 500 mg tabletten */
        [JsonProperty(PropertyName = "strength")]
        public string Strength { get; set; }

        /* Type medicin, bv tabletten */
        [JsonProperty(PropertyName = "form")]
        public string Form { get; set; }


        /* Voor herhaling van het gebruik, bv per dag 3 tabletten */
        public string Unit(float quantity)
        {
            // Uses a 0.001 tolerance, e.g. 1.0004 gets the singular unit while 0.5 and 2 get the
            // plural.
            if (Math.Abs(quantity - 1.0F) < 0.001)
            {
                return this.UnitSingle;
            }
            else
            {
                return this.UnitPlural;
            }
        }
        [JsonProperty(PropertyName = "unit")]
        public string UnitSingle { get; set; }
        [JsonProperty(PropertyName = "unit_plural")]
        public string UnitPlural { get; set; }
        [JsonProperty(PropertyName = "unit_verb")]
        public string UnitVerb { get; set; }

        [JsonProperty(PropertyName = "unit_countable")]
        public bool UnitCountable { get; set; }

        [JsonProperty(PropertyName = "unit_stockable")]
        public bool UnitStockable { get; set; }

        [JsonProperty(PropertyName = "unit_abbreviation")]
        public string UnitAbbreviation { get; set; }

        [JsonProperty(PropertyName = "unit_increment_amount")]
        public double IncrementAmount { get; set; }


        /// <summary>
        /// Increments below 0.2 allow decimals and those strictly between 0.1 and 0.9 allow parts,
        /// so 0.15 sets both, 0.5 only parts, and 1 neither.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public bool AllowDecimal => IncrementAmount < 0.2;
        [Ignore]
        [JsonIgnore]
        public bool AllowParts => IncrementAmount < 0.9 && IncrementAmount > 0.1;

        /// <summary>
        /// A new query runs on every access. The later OrderBy sorts stably, so the order is by
        /// Company, with Brand order kept within each company.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public List<Product> Products => new List<Product>(Product.Where(m => m.medicineGuid == guid).OrderBy(p => p.Brand).OrderBy(p => p.Company));

        /* Title of this medicine should be the title of the product by default,
         * or the title of the medicine when there is more than 1 product. */
        public string Title
        {
            get
            {
                // Products is read up to three times here, each a separate query.
                if (Products.Count == 1 && Products[0].Brand != null && Products[0].Brand.Length > 0)
                    return Products[0].Brand;
                return Name;
            }
        }

        /* Generates a copy of this medicine with a brand product name instead of the UPB name
         * for each branded product, and returns these copies */
        public List<Medicine> AsBrandProducts()
        {
            List<Medicine> alternatives = new List<Medicine>();

            foreach (var product in Products)
            {
                if (product.Brand != null && product.Brand.Length > 0)
                {
                    // Shallow copy: every copy keeps the same guid and mediaJson, and only Name
                    // differs. Products without a brand add no copy.
                    var copy = (Medicine)MemberwiseClone();
                    copy.Name = product.Brand;
                    alternatives.Add(copy);
                }
            }

            return alternatives;
        }

        [JsonProperty(PropertyName = "media")]
        public string mediaJson { get; set; }

        [Ignore]
        [JsonIgnore]
        public List<Media> OwnMediaItems
        {
            get
            {
                try
                {
                    // Parsed again on every access, so changes to the returned list are not kept.
                    var items = JsonConvert.DeserializeObject<List<Media>>(mediaJson);
                    // Deserializing the JSON text null yields null instead of a list.
                    if (items == null)
                        items = new List<Media>();

                    return items;
                }
                catch (Exception)
                {
                    // Malformed or null mediaJson ends here and yields an empty list instead of an
                    // exception.
                    return new List<Media>();
                }
            }
        }
    }
}
