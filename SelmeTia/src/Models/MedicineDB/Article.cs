/*
 * Article is a medicine-database record linked up to a Product by productGuid and down to its
 * Barcodes by their articleGuid. The Product and the Barcodes are loaded lazily from the shared
 * connection on first read and cached in private fields, so the same instance doesn't see later
 * table changes. Media data is kept as a JSON string, and AllMediaItemsForDisplay merges the
 * article's own items with those of its product and of that product's medicine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using SQLite;
using Newtonsoft.Json;


namespace SelmeTia.Models.MedicineDB
{
    public class Article : Base<Article>
    {
        /// <summary>
        /// Caches for the lazy lookups below; null means not loaded yet.
        /// </summary>
        private Barcode[] _barcodes;
        private Product _product;

        public Article()
        {
            // Starting with an empty JSON array lets OwnMediaItems return an empty list for
            // articles built in code.
            mediaJson = "[]";
        }

        [PrimaryKey]
        [JsonProperty(PropertyName="_id")]
        public virtual string guid { get; set; }

        /* Product belonging to this article */
        [Indexed]
        [JsonProperty(PropertyName = "product_id")]
        public string productGuid { get; set; }

        /* All barcodes belonging to this article */
        [Ignore]
        [JsonIgnore]
        public Barcode[] Barcodes
        {
            get
            {
                // Queries barcodes by this article's guid once; an empty result is cached as an
                // empty array, so the query isn't run again.
                return _barcodes ?? (_barcodes = db.Table<Barcode>().Where(b => b.articleGuid == guid).ToArray());
            }
        }


        /* UPB item number */
        [Indexed]
        [JsonProperty(PropertyName = "rvg_number")]
        public int Rvg { get; set; }

        /* Amount of medicine in this article, usually milligrams but could also be grams */
        [JsonProperty(PropertyName = "amount")]
        public double Amount { get; set; }

        /* Has expired? */
        [JsonProperty(PropertyName = "obsolete")]
        public bool Obsolete { get; set; }

        /* Nummer in going digit format */
        [JsonProperty(PropertyName = "article_number")]
        public int ArticleNumber { get; set; }

        [Ignore]
        [JsonIgnore]
        public Product Product
        {
            get
            {
                // Loaded once by primary key through Base.Get and then reused.
                return _product ?? (_product = Product.Get(productGuid));
            }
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
                    // A fresh list is parsed on each read, so edits to the returned list aren't
                    // written back to mediaJson; a JSON null or unparsable text both give an empty
                    // list.
                    var items = JsonConvert.DeserializeObject<List<Media>>(mediaJson);
                    if (items == null)
                        items = new List<Media>();

                    return items;
                }
                catch (Exception)
                {
                    return new List<Media>();
                }
            }
        }

        [Ignore]
        [JsonIgnore]
        public List<Media> AllMediaItemsForDisplay
        {
            get
            {
                // Starts from the article's own items, so they take precedence: a product or
                // medicine item is added only when no item already in the list has the same Label
                // and SubLabel, compared case-sensitively.
                List<Media> medicationInformationList = OwnMediaItems;

                foreach (Media newMedia in Product.OwnMediaItems)
                {
                    bool found = false;

                    foreach (Media m in medicationInformationList)
                    {
                        if (newMedia.Label.Equals(m.Label) && newMedia.SubLabel.Equals(m.SubLabel))
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        medicationInformationList.Add(newMedia);
                    }
                }

                // Medicine items are checked against the list that already holds the added product
                // items. Example: article has A/x, product has A/x and B/y, medicine has B/y and
                // C/z; the result is A/x, B/y (the product's) and C/z.
                foreach (Media newMedia in Product.Medicine.OwnMediaItems)
                {
                    bool found = false;

                    foreach (Media m in medicationInformationList)
                    {
                        if (newMedia.Label.Equals(m.Label) && newMedia.SubLabel.Equals(m.SubLabel))
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        medicationInformationList.Add(newMedia);
                    }
                }

                return medicationInformationList;
            }
        }
    }
}
