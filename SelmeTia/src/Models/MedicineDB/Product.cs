/*
 * Maps a product row of the medicine database, which is tied to a medicine and to articles through
 * guid columns. It adds lazily loaded links, display text and search. Medicine and UserProduct are
 * looked up once and cached on the instance, while Articles and the media lists are rebuilt on
 * every read. AllMediaItemsForDisplay merges media from the product, its medicine and its
 * articles, and earlier sources win when labels are equal. The obsolete unit helpers convert
 * between API unit strings, form names, FormType, ProductUnitType and localized labels, and the
 * two static searches run joined SQL queries over the medicine, product and article tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelmeTia.Models.UserDB;
using Newtonsoft.Json;
using SQLite;

namespace SelmeTia.Models.MedicineDB
{
    public class Product : Base<Product>
    {
        /// <summary>
        /// Starting with an empty JSON array means a new instance parses to an empty media list
        /// instead of reaching the fallback in OwnMediaItems.
        /// </summary>
        public Product()
        {
            mediaJson = "[]";
        }

        /// <summary>
        /// guid is the key that Articles and UserProduct match against their productGuid columns,
        /// while medicineGuid links to the parent Medicine.
        /// </summary>
        [PrimaryKey]
        [JsonProperty(PropertyName = "_id")]
        public virtual string guid { get; set; }
        [Indexed]
        [JsonProperty(PropertyName = "medicine_id")]
        public string medicineGuid { get; set; }
        [Indexed]
        [JsonProperty(PropertyName = "brand")]
        public string Brand { get; set; }
        [Indexed]
        [JsonProperty(PropertyName = "company")]
        public string Company { get; set; }
        [JsonProperty(PropertyName = "ddd")]
        public float DefinedDailyDose { get; set; }
        [JsonProperty(PropertyName = "driving_ability")]
        public int DrivingAbility { get; set; }

        private Medicine _medicine;
        /// <summary>
        /// AllowParts and AllowDecimal read through Medicine, so they trigger its lookup on first
        /// use.
        /// </summary>
        [Ignore, JsonIgnore]
        public bool AllowParts => Medicine.AllowParts;
        [Ignore, JsonIgnore]
        public bool AllowDecimal => Medicine.AllowDecimal;
        /// <summary>
        /// Fetched on first access and cached. A lookup that returns null is tried again on the
        /// next read. Form and both titles also go through this property.
        /// </summary>
        [Ignore, JsonIgnore]
        public Medicine Medicine
        {
            get
            {
                if (_medicine == null)
                {
                    _medicine = Base<Medicine>.Get(medicineGuid);
                }
                return _medicine;
            }
        }

        /// <summary>
        /// Each read runs a new query and builds a new list.
        /// </summary>
        [Ignore, JsonIgnore]
        public List<Article> Articles => new List<Article>(Base<Article>.Where(m => m.productGuid == guid));

        [JsonProperty(PropertyName = "media")]
        public string mediaJson { get; set; }

        /// <summary>
        /// Parses mediaJson on each read and always returns a new list. JSON null gives an empty
        /// list, and malformed JSON is caught and also gives an empty list. Callers may therefore
        /// add to the result without touching mediaJson.
        /// </summary>
        [Ignore, JsonIgnore]
        public List<Media> OwnMediaItems
        {
            get
            {
                try
                {
                    List<Media> mediaList = JsonConvert.DeserializeObject<List<Media>>(mediaJson);
                    if (mediaList == null)
                    {
                        mediaList = new List<Media>();
                    }

                    return mediaList;
                }
                catch
                {
                    return new List<Media>();
                }
            }
        }

        /// <summary>
        /// When the linked user product is of type Article, that article's own display list is
        /// returned instead. Otherwise the product's own media come first, then medicine media,
        /// then the media of each article. An item is added only when no item already collected has
        /// equal labels, so earlier sources win: a medicine item whose labels match a product item
        /// is dropped. Article items carrying one fixed label are always skipped.
        /// </summary>
        [Ignore, JsonIgnore]
        public List<Media> AllMediaItemsForDisplay
        {
            get
            {
                if (UserProduct != null && UserProduct.Type == UserProductType.Article)
                {
                    return UserProduct.Article.AllMediaItemsForDisplay;
                }

                List<Media> mediaItems = OwnMediaItems;

                foreach (Media medicineMediaItem in Medicine.OwnMediaItems)
                {
                    if (!mediaItems.Any(productMediaItem => medicineMediaItem.HasEqualLabels(productMediaItem)))
                    {
                        mediaItems.Add(medicineMediaItem);
                    }
                }

                foreach (Article article in Articles)
                {
                    foreach (Media articleMediaItem in article.OwnMediaItems)
                    {
                        if (articleMediaItem.Label == "Takeda")
                        {
                            continue;
                        }
                        // The collected items include those added from earlier articles, so an
                        // item with equal labels on two articles appears only once.
                        bool shouldBeIncluded = mediaItems.Any(includedMediaItem => articleMediaItem.HasEqualLabels(includedMediaItem));
                        if (!shouldBeIncluded)
                        {
                            mediaItems.Add(articleMediaItem);
                        }
                    }
                }

                return mediaItems;
            }
        }

        /// <summary>
        /// Other, Piece and any unlisted value all map to the pieces text.
        /// </summary>
        [System.Obsolete]
        public static string UnitToStringOld(ProductUnitType type)
        {
            switch (type)
            {
                case ProductUnitType.Other:
                    return AppResources.ProductPieces;
                case ProductUnitType.Liter:
                    return AppResources.ProductLiter;
                case ProductUnitType.MilliLiter:
                    return AppResources.ProductMilliliter;
                case ProductUnitType.Gram:
                    return AppResources.ProductGram;
                case ProductUnitType.MilliGram:
                    return AppResources.ProductMilligram;
                case ProductUnitType.Piece:
                    return AppResources.ProductPieces;
                default:
                    return AppResources.ProductPieces;
            }
        }

        /// <summary>
        /// Raw unit string from the API's "unit" key, which UnitType parses.
        /// </summary>
        [JsonProperty(PropertyName = "unit")]
        [System.Obsolete]
        public string UnitTypeFromApi { get; set; }

        /// <summary>
        /// Parsed on each read through StringToUnit, so a null API value gives Piece.
        /// </summary>
        [Ignore, JsonIgnore]
        [System.Obsolete]
        public ProductUnitType UnitType => StringToUnit(UnitTypeFromApi);

        /// <summary>
        /// Takes the singular text for a count of one. A result of three or more characters gets
        /// its first character upper-cased, and a shorter one is returned unchanged.
        /// </summary>
        [System.Obsolete]
        public static string FormTypeToUnit(FormType formType)
        {
            string res = SelmeTia.Models.MedicineDB.Product.UnitToString(1, formType);
            if (res.Length > 2)
            {
                return char.ToUpper(res[0]) + res.Substring(1);
            }
            return res;
        }

        [System.Obsolete]
        public static FormType UnitToFormType(string form)
        {
            if (string.IsNullOrEmpty(form))
            {
                return FormType.NA;
            }
            if (form.ToUpper().Equals(AppResources.ProductInjectionCaps))
            {
                return FormType.Injection;
            }
            if (form.ToUpper().Equals(AppResources.ProductTabletCaps))
            {
                return FormType.Pieces;
            }
            if (form.ToUpper().Equals(AppResources.ProductCapsuleCaps))
            {
                return FormType.Pieces;
            }
            if (form.ToUpper().Equals(AppResources.ProductSuppositoryCaps))
            {
                return FormType.Pieces;
            }
            if (form.ToUpper().Equals(AppResources.ProductNoseCaps))
            {
                return FormType.Droplet;
            }
            if (form.ToUpper().Equals(AppResources.ProductEyeDropletCaps))
            {
                return FormType.Droplet;
            }
            if (form.ToUpper().Equals(AppResources.ProductEyeOintmentCaps))
            {
                return FormType.Ointment;
            }
            if (form.ToUpper().Equals(AppResources.ProductSachetCaps))
            {
                return FormType.Pieces;
            }
            if (form.ToUpper().Equals(AppResources.ProductFTUCaps))
            {
                return FormType.FTU;
            }
            if (form.ToUpper().Equals(AppResources.ProductDrinkCaps))
            {
                return FormType.ML;
            }
            if (form.ToUpper().Equals(AppResources.ProductBandageCaps))
            {
                return FormType.Pieces;
            }
            if (form.ToUpper().Equals(AppResources.ProductClysterCaps))
            {
                return FormType.Pieces;
            }
            if (form.ToUpper().Equals(AppResources.ProductVaginalTabletCapsuleCaps))
            {
                return FormType.Pieces;
            }
            if (form.ToUpper().Equals(AppResources.ProductSolutionCaps))
            {
                return FormType.ML;
            }
            if (form.ToUpper().Equals(AppResources.ProductPowderCaps))
            {
                return FormType.Pieces;
            }
            if (form.ToUpper().Equals(AppResources.ProductVaginalCreamOintmentCaps))
            {
                return FormType.FTU;
            }
            if (form.ToUpper().Equals(AppResources.ProductEffervescentPowderCaps))
            {
                return FormType.Pieces;
            }
            if (form.ToUpper().Equals(AppResources.ProductInjectionPowderCaps))
            {
                return FormType.Pieces;
            }
            if (form.ToUpper().Equals(AppResources.ProductSpumeCaps))
            {
                return FormType.ML;
            }
            if (form.ToUpper().Equals(AppResources.ProductEarDropletCaps))
            {
                return FormType.Droplet;
            }
            if (form.ToUpper().Equals(AppResources.ProductEarOintmentCaps))
            {
                return FormType.Ointment;
            }
            if (form.ToUpper().Equals(AppResources.ProductInfusionFusionCaps) ||
                form.ToUpper().Equals(AppResources.ProductNA))
            {
                return FormType.NA;
            }
            if (form.ToUpper().Equals(AppResources.ProductMLCaps))
            {
                return FormType.ML;
            }
            return FormType.Pieces;
        }

        /// <summary>
        /// The singular text is chosen when count is within 0.1 of 1. A count of 1 or 1.05 is
        /// singular, while 0, 0.5 and 1.2 take the plural text.
        /// </summary>
        [System.Obsolete]
        public static string UnitToString(float count, string form)
        {
            return Math.Abs(count - 1) < 0.1 ? UnitToStringSingle(form) : UnitToStringMulti(form);
        }

        [System.Obsolete]
        public static string UnitToString(float count, FormType formType)
        {
            // The same 0.1 tolerance applies here as in the string overload.
            return Math.Abs(count - 1) < 0.1 ? UnitToStringSingle(formType) : UnitToStringMulti(formType);
        }

        [System.Obsolete]
        private static string UnitToStringSingle(string form)
        {
            return UnitToStringSingle(SelmeTia.Models.MedicineDB.Product.UnitToFormType(form));
        }

        /// <summary>
        /// FormType values without a case fall back to the pieces text.
        /// </summary>
        [System.Obsolete]
        private static string UnitToStringSingle(FormType formType)
        {
            switch (formType)
            {
                case FormType.Injection:
                    return AppResources.ProductInjectionLower;
                case FormType.Pieces:
                    return AppResources.ProductPieces;
                case FormType.Droplet:
                    return AppResources.ProductDropletLower;
                case FormType.Inhalation:
                    return AppResources.ProductInhalationLower;
                case FormType.Ointment:
                    return AppResources.ProductOintmentLower;
                case FormType.FTU:
                    return AppResources.ProductFTU;
                case FormType.ML:
                    return AppResources.ProductMLLower;
                case FormType.NA:
                    return AppResources.ProductNALower;
            }
            return AppResources.ProductPieces;
        }

        [System.Obsolete]
        private static string UnitToStringMulti(string form)
        {
            return UnitToStringMulti(SelmeTia.Models.MedicineDB.Product.UnitToFormType(form));
        }

        [System.Obsolete]
        private static string UnitToStringMulti(FormType formType)
        {
            switch (formType)
            {
                case FormType.Injection:
                    return AppResources.ProductInjectionsLower;
                case FormType.Pieces:
                    return AppResources.ProductPieces;
                case FormType.Droplet:
                    return AppResources.ProductDropletsLower;
                case FormType.Inhalation:
                    return AppResources.ProductInhalationsLower;
                case FormType.Ointment:
                    return AppResources.ProductOintmentLower;
                case FormType.FTU:
                    return AppResources.ProductFTUs;
                case FormType.ML:
                    return AppResources.ProductMLLower;
                case FormType.NA:
                    return AppResources.ProductNALower;
            }
            return AppResources.ProductPieces;
        }

        /// <summary>
        /// Short-label counterpart of UnitToStringOld: Other, Piece and any unlisted value all give
        /// the pcs text.
        /// </summary>
        [System.Obsolete]
        public static string UnitToShortString(ProductUnitType type)
        {
            switch (type)
            {
                case ProductUnitType.Other:
                    return AppResources.ProductPcsLower;
                case ProductUnitType.Liter:
                    return AppResources.ProductLLower;
                case ProductUnitType.MilliLiter:
                    return AppResources.ProductMLLower;
                case ProductUnitType.Gram:
                    return AppResources.ProductGrLower;
                case ProductUnitType.MilliGram:
                    return AppResources.ProductMgLower;
                case ProductUnitType.Piece:
                    return AppResources.ProductPcsLower;
                default:
                    return AppResources.ProductPcsLower;
            }
        }

        /// <summary>
        /// Reverses UnitToShortString for liter, milliliter, gram and milligram. The match is exact
        /// and case-sensitive. Null or any other text, including the pcs label, gives Piece, so
        /// Other is never returned.
        /// </summary>
        [System.Obsolete]
        public static ProductUnitType StringToUnit(string type)
        {
            if (type == null)
            {
                return ProductUnitType.Piece;
            }
            if (type.Equals(AppResources.ProductLLower))
            {
                return ProductUnitType.Liter;
            }
            if (type.Equals(AppResources.ProductMLLower))
            {
                return ProductUnitType.MilliLiter;
            }
            if (type.Equals(AppResources.ProductGrLower))
            {
                return ProductUnitType.Gram;
            }
            if (type.Equals(AppResources.ProductMgLower))
            {
                return ProductUnitType.MilliGram;
            }
            return ProductUnitType.Piece;
        }

        private UserProduct _userProduct;
        /// <summary>
        /// Takes the first UserMedicine row whose productGuid equals this guid and caches it once
        /// found. With no match it stays null and is queried again on the next read.
        /// </summary>
        [Ignore, JsonIgnore]
        public UserProduct UserProduct
        {
            get
            {
                if (_userProduct == null)
                {
                    _userProduct = UserProduct.Query("select * from UserMedicine WHERE productGuid = ? LIMIT 1", guid).FirstOrDefault();
                }
                return _userProduct;
            }
        }

        /// <summary>
        /// With a brand set, the title is BrandLabelText and the subtitle is the medicine name.
        /// Without a brand the two swap, so the subtitle shows the company or the unbranded text.
        /// </summary>
        public string Title
        {
            get
            {
                if (!SelmeTiaExtensions.IsNullOrEmpty(Brand))
                {
                    return BrandLabelText;
                }
                return Medicine.Name;
            }
        }

        public string SubTitle
        {
            get
            {
                if (Brand != null && Brand.Length > 0)
                {
                    return Medicine.Name;
                }
                return BrandLabelText;
            }
        }

        public string Form => Medicine.Form;

        /// <summary>
        /// Brand and Company are joined with no separator, so Brand "A" and Company "B" give "AB",
        /// and two nulls join to an empty string. When SelmeTiaExtensions.IsNullOrEmpty rejects the
        /// joined text, the localized unbranded text is returned.
        /// </summary>
        public string BrandLabelText
        {
            get
            {
                var unbranded = Brand + Company;
                if (!SelmeTiaExtensions.IsNullOrEmpty(unbranded))
                {
                    return unbranded;
                }
                return AppResources.Unbranded;
            }
        }

        /// <summary>
        /// Returns an empty list for empty input or for input of two characters or fewer, so "ab"
        /// finds nothing while "abc" is searched.
        /// </summary>
        public static List<Product> ProductsForSearch(string searchString)
        {
            if (SelmeTiaExtensions.IsNullOrEmpty(searchString))
            {
                return new List<Product>();
            }
            if (searchString.Length <= 2)
            {
                return new List<Product>();
            }
            // Input that parses as an int, such as "12345" or "-7", also matches Article.Rvg
            // exactly. Digit strings beyond the int range, such as "12345678901", skip that clause
            // and are matched by LIKE only.
            if (int.TryParse(searchString, out int _))
            {
                // The inner joins return only products that have a medicine and at least one
                // article, and DISTINCT collapses the extra rows that a product with several
                // articles would produce. Each value is bound as a parameter in placeholder order
                // and wrapped in % for a substring match.
                return SelmeTia.Database.DatabaseManager.MedicineDb.Query<Product>("SELECT DISTINCT Product.* FROM Medicine INNER JOIN Product ON Product.medicineGuid = Medicine.guid INNER JOIN Article ON Article.productGuid = Product.guid " +
                                        "WHERE Product.Brand LIKE ? OR Product.Company LIKE ? OR Medicine.Name LIKE ? OR Article.Ean LIKE ? OR Article.Hibc LIKE ? OR Article.Rvg = ? " +
                                        "ORDER BY Medicine.Name",
                    "%" + searchString + "%",
                    "%" + searchString + "%",
                    "%" + searchString + "%",
                    "%" + searchString + "%",
                    "%" + searchString + "%",
                    searchString);
            }
            else
            {
                return SelmeTia.Database.DatabaseManager.MedicineDb.Query<Product>("SELECT DISTINCT Product.* FROM Medicine INNER JOIN Product ON Product.medicineGuid = Medicine.guid INNER JOIN Article ON Article.productGuid = Product.guid " +
                                        "WHERE Product.Brand LIKE ? OR Product.Company LIKE ? OR Medicine.Name LIKE ? OR Article.Ean LIKE ? OR Article.Hibc LIKE ? " +
                                        "ORDER BY Medicine.Name",
                    "%" + searchString + "%",
                    "%" + searchString + "%",
                    "%" + searchString + "%",
                    "%" + searchString + "%",
                    "%" + searchString + "%");
            }
        }

        /// <summary>
        /// Uses the same query shape as ProductsForSearch but returns distinct medicines and makes
        /// no length check. An empty or null string becomes the pattern %%, which matches every row
        /// where at least one compared column is not null.
        /// </summary>
        public static List<Medicine> MedicinesForSearch(string searchString)
        {
            if (int.TryParse(searchString, out int _))
            {
                return SelmeTia.Database.DatabaseManager.MedicineDb.Query<Medicine>("SELECT DISTINCT Medicine.* FROM Medicine INNER JOIN Product ON Product.medicineGuid = Medicine.guid INNER JOIN Article ON Article.productGuid = Product.guid " +
                                        "WHERE Product.Brand LIKE ? OR Product.Company LIKE ? OR Medicine.Name LIKE ? OR Article.Ean LIKE ? OR Article.Hibc LIKE ? OR Article.Rvg = ? " +
                                        "ORDER BY Medicine.Name",
                    "%" + searchString + "%",
                    "%" + searchString + "%",
                    "%" + searchString + "%",
                    "%" + searchString + "%",
                    "%" + searchString + "%",
                    searchString);
            }
            else
            {
                return SelmeTia.Database.DatabaseManager.MedicineDb.Query<Medicine>("SELECT DISTINCT Medicine.* FROM Medicine INNER JOIN Product ON Product.medicineGuid = Medicine.guid INNER JOIN Article ON Article.productGuid = Product.guid " +
                                        "WHERE Product.Brand LIKE ? OR Product.Company LIKE ? OR Medicine.Name LIKE ? OR Article.Ean LIKE ? OR Article.Hibc LIKE ? " +
                                        "ORDER BY Medicine.Name",
                    "%" + searchString + "%",
                    "%" + searchString + "%",
                    "%" + searchString + "%",
                    "%" + searchString + "%",
                    "%" + searchString + "%");
            }
        }
    }
}
