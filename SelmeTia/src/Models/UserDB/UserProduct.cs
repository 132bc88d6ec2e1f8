/*
 * Models a user's medicine entry that is either typed in by the user (Type Own, with Own* fields)
 * or linked to a catalogue product or article by guid. Most display properties take the Own field
 * for own entries and otherwise read through the lazily cached Product. Related rows
 * (practitioner, photos, prescriptions, medicine amounts) load on demand through LoadChild, and
 * most are guarded by flags. AddUserProduct looks for existing entries of the same medicine and
 * may ask the caller before AddProduct sets the guids and saves. Save, SaveAsync and Delete keep
 * events, a cache and the app index in step with the stored row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using SelmeTia.Controllers;
using SelmeTia.Models.MedicineDB;
using SelmeTia.ViewModels.Schedule;
using SelmeTia.Util;
using SelmeTia.Models.UserDB.PersonalInfo;
using SelmeTia.Models.UserDB.Schedule;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SelmeTia.Models.UserDB
{
    public class UserProduct : UserProductTable, ILocalUserProduct, IUserMedicine, ILocalModel<UserProductTable.Child>
    {
        /// <summary>
        /// Invoked by AddUserProduct with the first switched-off content module whose MedicineIDs
        /// include the added medicine guid.
        /// </summary>
        public delegate void AddedTriggeringProductDelegate(ContentModule module);

        public static AddedTriggeringProductDelegate AddedTriggeringProduct;

        [ManyToOne]
        public PersonalInfoPractitioner Practitioner { get; set; }

        /// <summary>
        /// Once true, LoadPractitioner skips its query and SaveActions writes Practitioner's id
        /// back into PractitionerId.
        /// </summary>
        private bool DidLoadPractitioner = false;

        [OneToMany]
        public List<ProductPhoto> ProductPhotos { get; set; }

        private bool DidLoadProductPhotos = false;
        public List<ILocalPrescription> Prescriptions { get; set; }
        private bool DidLoadPrescriptions = false;

        /// <summary>
        /// Cache behind Product; AddProduct clears it so the next read fetches the newly linked
        /// product.
        /// </summary>
        private Product _product;

        #region test 

        /// <summary>
        /// Unlike the other children, this list has no loaded flag, so every LoadChild request
        /// queries it again.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All), JsonIgnore]
        public List<ProductAmount> MedicineAmounts { get; set; }
        #endregion

        /// <summary>
        /// Raised for each photo in Delete just before that photo row is deleted.
        /// </summary>
        public static event DeleteProductPhotoDelegate DeletingProductPhoto;

        /// <summary>
        /// Earliest start and latest end over all prescriptions. For example, prescriptions running
        /// day 3–10 and day 5–20 give (day 3, day 20). With none, both values are Date.MinValue.
        /// </summary>
        public (Date firstDate, Date lastDate) CalculatedStartEndDate
        {
            get
            {
                LoadChild(Child.Prescriptions);
                if (Prescriptions.Count != 0)
                {
                    return (Prescriptions.Min(p => p.StartDate), Prescriptions.Max(p => p.EndDate));
                }

                return (Date.MinValue, Date.MinValue);
            }
        }

        /// <summary>
        /// Not stored in SQLite; sent in JSON as "name" and filled by OnSerializingMethod just
        /// before serialization.
        /// </summary>
        [Ignore]
        [JsonProperty(PropertyName = "name")]
        public string ApiName { get; set; }

        /// <summary>
        /// Built from productGuid. Delete uses the same string as the key to remove the entry from
        /// the app index.
        /// </summary>
        [Ignore]
        public string DetailPageUrl
        {
            get
            {
                return "https://info.example/medicine/" + productGuid;
            }
        }
        
        #region New Product Adding
        public delegate void PermissionResultDelegate(UserProduct userProduct);
        public delegate void ReplacePermissionDelegate(List<UserProduct> userProducts, Product product, PermissionResultDelegate resultDelegate);
        public delegate void AddOrReplaceResultDelegate(UserProduct userProduct, AddUserProductResult result);
        /// <summary>
        /// Success shares New's value, so callers that compare against Success match New and never
        /// match Replaced.
        /// </summary>
        public enum AddUserProductResult
        {
            New,
            Replaced,
            Success = New
        }
            
        /// <summary>
        /// For an article, the guid is first resolved to its product guid, so all matching below is
        /// done per medicine product. Every non-own entry is then scanned through its medicine's
        /// products. An entry is collected once for each product guid or article guid that matches,
        /// so oldProducts can hold the same entry more than once.
        /// </summary>
        public static void AddUserProduct(string productOrArticleGuid, UserProductType type, AddOrReplaceResultDelegate resultDelegate, ReplacePermissionDelegate replacePermission = null)
        {
            var oldProducts = new List<UserProduct>();
            string medicineGuid;
            string articleGuid = null;
            if(type == UserProductType.Article)
            {
                articleGuid = productOrArticleGuid;
                medicineGuid = MedicineDB.Base<Article>.Get(articleGuid).productGuid;
            }
            else
            {
                medicineGuid = productOrArticleGuid;
            }

            if (AddedTriggeringProduct != null)
            {
                foreach (var module in ContentModule.Where(m => m.IsOn == false))
                {
                    if (module.MedicineIDs.Contains(medicineGuid))
                    {
                        AddedTriggeringProduct(module);
                        break;
                    }
                }
            }

            foreach (UserProduct userProduct in GetAll())
            {
                if (userProduct.Type != UserProductType.Own)
                {
                    foreach (var product in userProduct.Product.Medicine.Products)
                    {
                        if(product.guid == medicineGuid)
                            oldProducts.Add(userProduct);
                        else if (articleGuid != null)
                        {
                            foreach (var article in product.Articles)
                            {
                                if(article.guid == articleGuid)
                                    oldProducts.Add(userProduct);
                            }
                        }
                    }
                }
            }

            // Alarms are rescheduled here only when nothing matched; the other paths leave
            // rescheduling to later code.
            if (oldProducts.Count == 0)
                NotificationController.Reschedule(ScheduleType.Other, AlarmScheduleReason.MedicinesChanged);
            // With matches and a callback, the caller picks the entry to reuse. A null choice
            // creates a fresh entry, yet both cases report Replaced. Without a callback, matches
            // are ignored and a new entry is created.
            if (oldProducts.Count != 0 && replacePermission != null)
            {
                var product = Product.Get(medicineGuid);

                replacePermission(oldProducts, product, (userProduct) => {
                    if (userProduct == null)
                        userProduct = new UserProduct();
                    userProduct.AddProduct(productOrArticleGuid, type);
                    resultDelegate(userProduct, AddUserProductResult.Replaced);
                });
            }
            else
            {
                UserProduct newUserProduct = new UserProduct();
                newUserProduct.AddProduct(productOrArticleGuid, type);
                resultDelegate(newUserProduct, AddUserProductResult.New);
            }
        }
        #endregion

        #region Loading

        /// <summary>
        /// Dispatches one child kind to its loader. Each loader does nothing until the row has been
        /// saved, because the queries key on Id.
        /// </summary>
        protected override void LoadChild(Child child, bool selfIsSaved)
        {
            switch (child)
            {
                case Child.MedicineAmounts:
                    LoadMedicineAmounts(selfIsSaved);
                    break;
                case Child.Practitioner:
                    LoadPractitioner(selfIsSaved);
                    break;
                case Child.ProductPhotos:
                    LoadProductPhotos(selfIsSaved);
                    break;
                case Child.Prescriptions:
                    LoadPrescriptions(selfIsSaved);
                    break;
            }
        }

        private void LoadPractitioner(bool selfIsSaved)
        {
            if (selfIsSaved && !DidLoadPractitioner)
            {
                Practitioner = PersonalInfoPractitioner.Get(PractitionerId);
                DidLoadPractitioner = true;
            }
        }

        /// <summary>
        /// Re-queries on every call and replaces the list, so amounts added in memory but not yet
        /// saved are dropped. Each amount gets its back-reference to this entry.
        /// </summary>
        private void LoadMedicineAmounts(bool selfIsSaved)
        {
            if (selfIsSaved)
            {
                MedicineAmounts = ProductAmount.Where("UserMedicineId = ?", Id);
                foreach (var productAmount in MedicineAmounts)
                {
                    productAmount.Product = this;
                }
            }
        }

        private void LoadProductPhotos(bool selfIsSaved)
        {
            if (selfIsSaved && !DidLoadProductPhotos)
            {
                // Photos link by ProductId, while amounts and prescriptions are queried by raw
                // column name.
                ProductPhotos = ProductPhoto.Where(p => p.ProductId == Id).ToList();
                foreach (var productPhoto in ProductPhotos)
                    productPhoto.Product = this;
                DidLoadProductPhotos = true;
            }
        }

        private void LoadPrescriptions(bool selfIsSaved)
        {
            if (selfIsSaved && !DidLoadPrescriptions)
            {
                // Results are stored as ILocalPrescription, and each one is pointed back at this
                // entry so it can reach its product without another query.
                Prescriptions = Schedule.Prescription.Where("UserProductId = ?", Id).ToList<ILocalPrescription>();
                foreach (var prescription in Prescriptions)
                {
                    prescription.UserProduct = this;
                }

                DidLoadPrescriptions = true;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// An empty guid or a failing lookup returns null without caching, so the next read tries
        /// the lookup again.
        /// </summary>
        [Ignore]
        public Product Product
        {
            get
            {
                if (_product == null)
                {
                    if (string.IsNullOrEmpty(productGuid))
                        return null;
                    try{
                        _product = Product.Get(productGuid);
                    }catch {
                        return null;
                    }
                }
                                
                return _product;
            }
        }
        /// <summary>
        /// Not cached, so each read does a fresh lookup by articleGuid.
        /// </summary>
        [Ignore]
        public Article Article
        {
            get
            {
                if (articleGuid == null)
                    return null;
                return Article.Get(articleGuid);
            }
        }
        #endregion

        public UserProduct()
        {
            MedicineAmounts = new List<ProductAmount>();
            ProductPhotos = new List<ProductPhoto>();
            // -1 marks stock as unset. SaveActions raises the stock event only when Stock is above
            // -1.
            Stock = -1f;
        }

        /// <summary>
        /// Creates an own entry from user input, copies the form and unit settings from
        /// formUnitType, and saves it at once.
        /// </summary>
        public static UserProduct AddOwn(string ean, string name, string strength, string brand, string size, MedicineFormUnitType formUnitType)
        {
            UserProduct userProduct = new UserProduct { Type = UserProductType.Own, Ean = ean, OwnName = name, OwnStrength = strength,OwnBrand = brand, OwnPackingSize = size};
            userProduct.SetFormType(formUnitType);
            userProduct.Save();
            return userProduct;
        }

        public void SetFormType(MedicineFormUnitType formUnitType)
        {
            OwnForm = formUnitType.Form;
            OwnUnitSingle = formUnitType.UnitSingle;
            OwnUnitPlural = formUnitType.UnitPlural;
            OwnCountable = formUnitType.Countable;
            OwnStockable = formUnitType.Stockable;
            OwnAction = formUnitType.Action;
            OwnUnitAbbreviation = formUnitType.Abbreviation;
            OwnIncrementAmount = formUnitType.IncrementAmount;
        }

        /// <summary>
        /// Maps an old form string to the new form/unit type, then calls the main overload.
        /// </summary>
        [Obsolete]
        public static UserProduct AddOwn(string ean, string name, string strength, string brand, string size, string form = "tabletten")
        {
           return AddOwn(ean, name, strength, brand, size, MedicineFormUnitType.OldFormToNewType(form));
        }

        [Obsolete]
        public static UserProduct AddOwn(string ean, string name, string strength, string brand, string size, FormType formType)
        {
            // Converts the old FormType through Product.FormTypeToUnit, then calls the main
            // overload.
            return AddOwn(ean, name, strength, brand, size, Product.FormTypeToUnit(formType));
        }

        [Obsolete]
        public ProductUnitType UnitType
        {
            get 
            {
                if (Type == UserProductType.Own)
                {
                    return ProductUnitType.Piece;
                }
                return Product.UnitType;
            }
        }

        public bool AllowParts
        {
            get 
            {
                if (Type == UserProductType.Own)
                {
                    // An increment below 0.001 counts as unset, so the answer falls back to
                    // whether the unit text for 1 of Form is the pieces string. Otherwise only
                    // increments strictly between 0.1 and 0.9 allow parts: 0.5 gives true, while
                    // 0.05 and 1.0 give false.
                    return OwnIncrementAmount < 0.001 ? Product.UnitToString(1, Form) == AppResources.UserProductPieces : OwnIncrementAmount < 0.9 && OwnIncrementAmount > 0.1;
                }
                return Product.AllowParts;
            }
        }

        public bool AllowDecimal
        {
            get 
            {
                if (Type == UserProductType.Own)
                {
                    // An unset increment falls back to whether the unit text is millilitres.
                    // Otherwise any increment below 0.2 allows decimals: 0.1 gives true, 0.5 gives
                    // false.
                    return OwnIncrementAmount < 0.001 ? Product.UnitToString(1, Form) == AppResources.ProductMLLower : OwnIncrementAmount < 0.2;
                }
                return Product.AllowDecimal;
            }
        }

        /// <returns>unit of a MedicnePackaging</returns>
        public string Unit(float quantity)
        {
            if (Type == UserProductType.Own)
            {
                // Without a plural unit, the form is the label, or the pieces text when the form
                // is empty.
                if (OwnUnitPlural.IsNullOrEmpty())
                {
                    return string.IsNullOrEmpty(OwnForm) ? AppResources.UserProductPieces : OwnForm;
                }
              // A quantity within 0.001 of 1 uses the singular when one exists. So 1 gives
              // OwnUnitSingle, and 2 or 0.5 give OwnUnitPlural.
              return !OwnUnitSingle.IsNullOrEmpty() ? Math.Abs(quantity - 1) < 0.001 ? OwnUnitSingle : OwnUnitPlural : OwnUnitPlural;
            }
            return Product.Medicine.Unit(quantity);
        }

        public bool Countable
        {
            get
            {
                // This and the next four properties pick the own field for own entries and the
                // catalogue medicine's unit data otherwise, so they need Product to resolve for
                // non-own entries.
                return Type == UserProductType.Own ? OwnCountable : Product.Medicine.UnitCountable;
            }
        }

        public bool Stockable
        {
            get
            {
                return Type == UserProductType.Own ? OwnStockable : Product.Medicine.UnitStockable;
            }
        }

        public double IncrementAmount
        {
            get
            {
                return Type == UserProductType.Own ? OwnIncrementAmount : Product.Medicine.IncrementAmount;
            }
        }

        public string Action
        {
            get
            {
                return Type == UserProductType.Own ? OwnAction : Product.Medicine.UnitVerb;
            }
        }

        public string UnitAbbreviation
        {
            get
            {
                return Type == UserProductType.Own ? OwnUnitAbbreviation : Product.Medicine.UnitAbbreviation;
            }
        }

        public string Form
        {
            get 
            {
                if (Type == UserProductType.Own)
                {
                    // A null or empty own form shows the pieces text, matching the fallback in
                    // Unit.
                    return OwnForm != null && OwnForm != "" ? OwnForm : AppResources.UserProductPieces;
                }
                return Product.Form;

            }
        }

        public void SetOwnForm(string form)
        {
            OwnForm = form;
        }

        public string NicknameWithTitle
        {
            get
            {
                // With a nickname, the result is the nickname followed by the title in brackets.
                // For example, nickname "Morning" and title "X" give "Morning (X)".
                if (!Nickname.IsNullOrWhiteSpace())
                {
                    return Nickname + " (" + Title + ")";
                }

                return Title;
            }
        }

        //Unify multiple properties
        public string Title
        {
            get 
            {
                if (Type == UserProductType.Own)
                {
                    return Name;
                }
                return Product.Title;
            }
        }
        
        public string NicknameAdaptedTitle
        {
            get
            {
                if (!Nickname.IsNullOrWhiteSpace())
                {
                    return Nickname;
                }
                return Title;
            }
        }

        public string SubTitle
        {
            get 
            {
                if (Type == UserProductType.Own)
                {
                    return BrandLabelText;
                }
                return Product.SubTitle;
            }
        }

        public string NicknameAdaptedSubTitle
        {
            get
            {
                if (!Nickname.IsNullOrWhiteSpace())
                {
                    // When a nickname replaces the title line, the real title moves down into the
                    // subtitle line.
                    return Title;
                }

                return SubTitle;
            }
        }

        public string Name
        {
            get 
            {
                if (Type == UserProductType.Own)
                {
                    return OwnName;
                }
                return Product.Medicine.Name;
            }
        }
        
        /// <summary>
        /// Own entries give 0, articles give their own Rvg, and products give the first article's
        /// Rvg, or 0 if the product has no articles.
        /// </summary>
        public int Rvg => Type == UserProductType.Own ? 0 : Type == UserProductType.Article ? Article.Rvg : Product.Articles.Count > 0 ? Product.Articles[0].Rvg : 0;

        public string CleanBrandLabelText
        {
            get
            {
                // Unlike BrandLabelText, an own entry with an empty brand shows the own-input
                // label instead of an empty string.
                return Type == UserProductType.Own ? OwnBrand.IsNullOrEmpty() ? AppResources.UserProductOwnInput : OwnBrand : Product.BrandLabelText;
            }
        }

        public string BrandLabelText
        {
            get 
            {
                try
                {
                    if (Type == UserProductType.Own)
                    {
                        return OwnBrand;
                    }
                    return Product.BrandLabelText;
                }catch(Exception e)
                {
                    // Any failure, such as a catalogue product that no longer resolves, is logged
                    // with type, own brand and guid, and the label becomes empty.
                    Logger.Log(LogLevel.Error, e, new Dictionary<string, string> {["Type"] = Type.ToString(), ["OwnBrand"] = OwnBrand, ["Product"] = productGuid});
                    return ""; 
                }
            }
        }

        public string NameAtIntakeText
        {
            get 
            {
                try
                {
                    if (Type == UserProductType.Own)
                    {
                        var idForm = OwnName;
                        // A separating space is added only when the name has visible text and does
                        // not already end in a space.
                        if (!idForm.IsNullOrWhiteSpace() && !idForm.EndsWith(" "))
                        {
                            idForm += " ";
                        }
                        return idForm + AppResources.UserProductOwnInput;
                    }
                    else
                    {
                        if (!Product.Brand.IsNullOrWhiteSpace())
                        {
                            return Product.Brand;
                        }
                        else
                        {
                            string idForm = Product.Medicine.Name;
                            // An empty medicine name becomes a single space so the caller still
                            // gets a non-empty string.
                            if (idForm == "")
                            {
                                idForm = " ";
                            }
                            return idForm;
                        }
                    }
                }
                catch(Exception e)
                {
                    Logger.Log(LogLevel.Error, e, new Dictionary<string, string> { ["Type"] = Type.ToString(), ["OwnName"] = OwnName, ["Product"] = productGuid });
                    // Fallback after a logged failure; for catalogue entries OwnName is usually
                    // unset, so this may return null.
                    return OwnName; 
                }
            }
        }

        [SQLite.Ignore]
        [JsonProperty(PropertyName = "strength")]
        public string Strength
        {
            get 
            {
                return Type == UserProductType.Own ? OwnStrength : Product.Medicine.Strength;
            }
        }

        public bool IsActiveMedication
        {
            get
            {
                // Active means any prescription whose start and end dates both include today, with
                // both ends counted.
                LoadChild (UserProductTable.Child.Prescriptions);
                foreach (var p in Prescriptions) {
                    if (p.StartDate <= Date.Today && p.EndDate >= Date.Today) {
                        return true;
                    }
                }
                return false;
            }
        }

        // Because it might always be set even if image failed to load we set unique if it has to overwrite an old file
        public string PhotoFileName(bool unique = false)
        {
            // Unique names carry a new GUID and differ on every call. Otherwise the name is stable
            // per entry Id.
            string fileName = $"{"Product_Photo_"}";
            if (unique)
            {
                fileName += $"{Guid.NewGuid()}";
            }
            else
            {
                fileName += $"{Id}";
            }
            return fileName;
        }
        #region MedicineInformationhelper methods
        public List<Media> Media
        {
            get
            {
                if (Type == UserProductType.Own)
                {
                    return new List<Media>();
                }

                if (Type == UserProductType.Product)
                {
                    return Product.AllMediaItemsForDisplay;
                }

                if (Type == UserProductType.Article)
                {
                    return Article.AllMediaItemsForDisplay;
                }

                // Any type other than Own, Product or Article falls back to the product's media.
                return Product.AllMediaItemsForDisplay;
            }
        }

        #endregion
        public DateTime? ExpirationWarningDate
        {
            get
            {
                // DateTime.MinValue marks an expiry that was never set, so no warning is due.
                if (ExpirationDate == DateTime.MinValue)
                {
                    return null;
                }
                else
                {
                    try
                    {
                        // The warning is due at 11:00 local time, ExpirationDateNotificationDays
                        // before expiry. For example, an expiry on day 20 gives day 10 at 11:00. A
                        // result that would fall below DateTime.MinValue throws and yields null.
                        DateTime calculatedDate = new DateTime(ExpirationDate.Year, ExpirationDate.Month, ExpirationDate.Day, 11, 0, 0, DateTimeKind.Local);
                        return calculatedDate.AddDays(-ExpirationDateNotificationDays);
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Runs through the serializer's OnSerializing callback, so ApiName is filled as brand, a
        /// space, then name every time the entry is serialized.
        /// </summary>
        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            ApiName = BrandLabelText + " " + Name;
        }

        private const int ExpirationDateNotificationDays = 10;
        public List<float> ProductDayAmounts
        {
            get
            {
                LoadChild(Child.MedicineAmounts);
                // Slot 0–6 holds the total for the moment whose Day casts to that index. Amounts
                // without an intake moment are skipped. For example, 1 on day 0 plus 0.5 twice on
                // day 2 gives [1,0,1,0,0,0,0].
                List<float> productDayAmounts = new List<float>(7);
                for (int day = 0; day < 7; day++)
                {
                    float totalAmount = 0;
                    foreach (var productAmount in MedicineAmounts)
                    {
                        productAmount.LoadChild(ProductAmountTable.Child.IntakeMoment);
                        if (productAmount.IntakeMoment != null && (int)productAmount.IntakeMoment.Day == day)
                        {
                            totalAmount += productAmount.Amount;
                        }
                    }
                    productDayAmounts.Add(totalAmount);

                }
                return productDayAmounts;
            }
        }

        #region Saving
        /// <summary>
        /// Raised by AddProduct with the product that the new guids resolve to.
        /// </summary>
        public static event Action<Product> NewProductAdded;

        public void AddProduct(string productOrArticleGuid, UserProductType type)
        {
            LoadChildren();
            string articleGuid = null;
            if (type == UserProductType.Article)
            {
                // For an article, the article guid is kept and productGuid becomes the article's
                // product, so Product always names the medicine product.
                articleGuid = new string(productOrArticleGuid.ToCharArray());
                productOrArticleGuid = Article.Get(articleGuid).productGuid;
            }

            Type = type;
            productGuid = productOrArticleGuid;
            this.articleGuid = articleGuid;
            // Clearing the cache before Save makes the event below receive the newly linked
            // product, not the old one.
            _product = null;

            Save();

            NewProductAdded?.Invoke(Product);
        }

        /// <summary>
        /// Returns true as soon as one entry reports an unresolved guid. Checking entries can also
        /// save corrected product guids along the way.
        /// </summary>
        [Ignore]
        public static bool ShouldUpdateGuids
        {
            get
            {
                foreach (UserProduct userProduct in UserProduct.GetAll())
                {
                    if (userProduct.ShouldUpdateGuid())
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Returns true when the article, its product or the stored product no longer exists in the
        /// catalogue. When the article now points to another product, productGuid is corrected and
        /// saved as a side effect.
        /// </summary>
        public bool ShouldUpdateGuid()
        {
            if (articleGuid != null)
            {
                if (!Article.Where(a => a.guid == articleGuid).Any())
                    return true;
                var article = Article.Get(articleGuid);
                if (!Product.Where(p => p.guid == article.productGuid).Any())
                    return true;
                if(article.productGuid != productGuid)
                {
                    productGuid = article.productGuid;
                    Save();
                }
            }

            if (productGuid != null)
            {
                if (!Product.Where(p => p.guid == productGuid).Any())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null when Product does not resolve, for example an own entry without a product
        /// guid. Any other failure is logged and also yields null.
        /// </summary>
        public AppIndexContent? CreateIndex() {
            try {
                if(Product == null) {
                    return null;
                }

                return new AppIndexContent
                {
                    Type = "Drug",
                    Name = Title,
                    Description = SubTitle,
                    URL = DetailPageUrl,
                    Values = new Dictionary<string, string[]> {
                        {"dosageForm", new string[] {Form}},
                        {"drugUnit", new string[] {Strength +" "+ Form}},
                        {"manufacturer", new string[] {BrandLabelText}}
                    },
                    
                    Keywords = new string[] {
                        Title,
                        BrandLabelText,
                        Nickname,
                        Rvg.ToString()
                    }
                };
            }
            catch(Exception e) {
                Logger.Log(LogLevel.Error, e, null);
                return null;
            }
        }

        /// <summary>
        /// Blocks on SaveActions. With sync set, it calls base.Save directly and starts no
        /// asynchronous save.
        /// </summary>
        public override string Save()
        {
            return SaveActions(true).GetAwaiter().GetResult();
        }

        public override async Task<string> SaveAsync()
        {
            return await SaveActions(false);
        }

        private async Task<string> SaveActions(bool sync)
        {
            // The id is copied only after the practitioner was loaded, so a never-loaded null
            // Practitioner does not erase the stored PractitionerId.
            if (DidLoadPractitioner)
            {
                PractitionerId = Practitioner?.Id;
            }
            string startId = Id;
            string savedId;
            if(sync)
                savedId = base.Save();
            else
                savedId = await base.SaveAsync();
            // A null Id before saving means this save inserted a new row.
            if (startId == null) //New own created
            {
                SelmeTiaEvent.AddedAUserProduct();
            }
            // The driving-ability cache is cleared and the defaults saved on every save, since any
            // medicine change may affect that value.
            LocalDefaults.Instance.DrivingAbilityCache = null;
            LocalDefaults.Instance.Save(true);

            // This event fires on every save while a stock value is set, not only when stock
            // changes.
            if (Stock > -1.0)
            {
                SelmeTiaEvent.DidSetStockForMedicine();
            }
            if (_expirationDateChanged)
            {
                SelmeTiaEvent.DidSetExpirationDateForMedicine(this);
                // The flag is reset after the event, so each expiry change is reported once.
                _expirationDateChanged = false;
            }

            var index = CreateIndex();
            if(index != null) {
                AppIndexingDelegate.Update?.Invoke((AppIndexContent)index);
            }

            return savedId;
        }
        #endregion

        public override void Delete()
        {
            // Removal from the index uses the same URL that CreateIndex registers.
            AppIndexingDelegate.Remove?.Invoke(DetailPageUrl);

            IntakeHistoryController.InvalidateFutureHistory();

            // Photos are deleted first, and DeletingProductPhoto lets listeners act on each photo
            // before its row goes.
            LoadChild(Child.ProductPhotos);
            foreach (ProductPhoto photo in ProductPhotos)
            {
                DeletingProductPhoto?.Invoke(photo);
                photo.Delete();
            }
            LoadChild(Child.MedicineAmounts);
            foreach (var medicineAmount in MedicineAmounts)
            {

                Intake intake = null;

                medicineAmount.LoadChild(ProductAmountTable.Child.IntakeMoment);
                if (medicineAmount.IntakeMoment != null)
                {
                    medicineAmount.IntakeMoment.LoadChild(IntakeMomentTable.Child.Intake);
                    intake = medicineAmount.IntakeMoment.Intake;
                }

                // The amount is also removed from the in-memory list of its intake moment, so
                // saving the intake afterwards does not keep or re-save it.
                if (medicineAmount.IntakeMoment != null)
                {
                    int index = medicineAmount.IntakeMoment.MedicineAmounts.FindIndex(a => a.Id == medicineAmount.Id);
                    if(index > -1 && index < medicineAmount.IntakeMoment.MedicineAmounts.Count)
                        medicineAmount.IntakeMoment?.MedicineAmounts?.RemoveAt(index);
                }

                medicineAmount.Delete();

                if (intake != null)
                {
                    intake.Save();
                }
            }
            LoadChild(Child.Prescriptions);
            // Loops over a copy, so changes that DeleteWithChildren makes to Prescriptions cannot
            // disturb the loop.
            foreach (var prescription in new List<ILocalPrescription>(Prescriptions))
            {
                prescription.DeleteWithChildren();
            }
            // The entry's own row is deleted last, after all rows that refer to it.
            base.Delete();
        }

    }
}
