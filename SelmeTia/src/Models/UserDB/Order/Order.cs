/*
 * Models locally stored orders: OrderProduct rows for the products in an order and OrderStatus
 * rows for its status history, both tied to an OrderHistoryItem by HistoryId. UpdateStatuses
 * fetches orders from MedApi and merges them into the stored OrderHistoryItems. It creates unknown
 * orders, replaces their statuses, renames matched products or adds new ones, and saves each order
 * with its children. Any failure returns an empty list: API errors are dropped silently, and other
 * exceptions are logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using SelmeTia.Api;
using SelmeTia.Models.Helpers;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SelmeTia.Models.UserDB.Order
{
    /// <summary>
    /// One product line of an order, built from a user product or a catalogue product. Over JSON it
    /// carries userProductGuid, name and amount.
    /// </summary>
    public class OrderProduct : Base<OrderProduct>
    {
        private const string TableTitle = "OrderProduct";
        [JsonProperty(PropertyName = "userProductGuid")]
        public string UserProductGuid { get; set; }
        public string Name { get; set; }
        public string Brand { get; set; }
        public string Strength { get; set; }
        public string Color { get; set; }
        public string Form { get; set; }
        public MedicineDB.ProductUnitType UnitType { get; set; }
        public string productGuid { get; set; }
        public string articleGuid { get; set; }
        [ForeignKey(typeof(OrderHistoryItem))]
        public int HistoryId { get; set; }

        /// <summary>
        /// ApiName is not stored; OnSerializingMethod fills it just before Json.NET serializes the
        /// object.
        /// </summary>
        [Ignore]
        [JsonProperty(PropertyName = "name")]
        public string ApiName { get; set; }

        /// <summary>
        /// Always 1 and never stored, so every product line counts as a single unit.
        /// </summary>
        [Ignore]
        [JsonProperty(PropertyName = "amount")]
        public int Amount => 1;


        public OrderProduct()
        {
        }
        public OrderProduct(UserProduct userProduct)
        {
            // This constructor leaves UnitType at its default. The catalogue constructor below
            // leaves UserProductGuid, articleGuid and Color unset.
            UserProductGuid = userProduct.Id;
            productGuid = userProduct.productGuid;
            articleGuid = userProduct.articleGuid;
            Name = userProduct.Name;
            Brand = userProduct.BrandLabelText;
            Strength = userProduct.Strength;
            Form = userProduct.Form;
            Color = userProduct.Color;
        }
        public OrderProduct(MedicineDB.Product product)
        {
            productGuid = product.guid;
            Name = product.Title;
            Brand = product.BrandLabelText;
            Strength = product.Medicine.Strength;
            Form = product.Form;
            UnitType = product.UnitType;
        }
        public string RealForm
        {
            get
            {
                // Prefers the stored Form and otherwise derives a form text from UnitType.
                if (!string.IsNullOrEmpty(Form))
                    return Form;
                return MedicineDB.Product.UnitToStringOld(UnitType);
            }
        }
        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            // Joins brand and name with a space, so Brand "A" and Name "B" send "A B".
            ApiName = Brand + " " + Name;
        }
    }
    public class OrderStatus : Base<OrderStatus>
    {
        public string Guid { get; set; }

        public string StatusId { get; set; }
        public string Status { get; set; }
        public string State { get; set; }
        public DateTime Date { get; set; }
        [ForeignKey(typeof(OrderHistoryItem))]
        public int HistoryId { get; set; }
        
        public OrderStatus()
        {
        }

        public static implicit operator OrderStatus(OrderStatusResponse status)
        {
            // Copies five fields only. HistoryId stays 0 here and is set in UpdateStatuses before
            // each status is saved.
            return new OrderStatus
            {
                Guid = status.Guid,
                StatusId = status.StatusId,
                Status = status.Status,
                State = status.State,
                Date = status.Date
            };
        }

        public OrderStatus(DateTime date, string status)
        {
            Date = date;
            Status = status;
        }

        public static async Task<List<OrderHistoryItem>> UpdateStatuses()
        {
            try
            {
                var info = await MedApi.Instance().GetOrders();
                var statuses = info.OrderInfo;

                var doctorOrders = OrderHistoryItem.GetAll().ToList();
                foreach (var doctorOrder in doctorOrders)
                {
                    doctorOrder.LoadChildren(false, false);
                }

                foreach (var orderInfo in statuses)
                {
                    // Matches on Guid. A server order with no local match becomes a new
                    // OrderHistoryItem of type Custom and joins the returned list.
                    var doctorOrder = doctorOrders.FirstOrDefault(o => o.Guid == orderInfo.OrderGuid);
                    if (doctorOrder == null)
                        doctorOrders.Add(doctorOrder = new OrderHistoryItem(orderInfo, OrderType.Custom));
                    doctorOrder.LoadChildren(false, false);
                    if (orderInfo.UserInfo != null)
                        doctorOrder.CopyFrom(orderInfo.UserInfo);

                    // Deletes the stored statuses before the list is replaced from the server, so
                    // old rows don't remain alongside the new ones.
                    foreach (var status in doctorOrder.Statuses ?? new List<OrderStatus>())
                    {
                        status.Delete();
                    }

                    doctorOrder.Statuses = orderInfo.Statuses.Select(s => (OrderStatus) s).ToList();
                    doctorOrder.PossibleStatuses = orderInfo.PossibleStatuses;
                    doctorOrder.PharmacyGuid = orderInfo.PharmacyGuid;
                    doctorOrder.PharmacyName = orderInfo.PharmacyName;

                    foreach (var status in doctorOrder.Statuses ?? new List<OrderStatus>())
                    {
                        // Links each new status to the order through its ID and saves it on its
                        // own.
                        status.HistoryId = doctorOrder.ID;
                        status.Save();
                    }


                    foreach (var orderProduct in orderInfo.Products ?? new List<OrderInfoProduct>())
                    {
                        // Skips product lines that carry neither guid, since nothing can be
                        // matched or built from them.
                        if (orderProduct.ProductGuid == null && orderProduct.UserProductGuid == null)
                            continue;

                        var existingProduct = (OrderProduct) null;

                        // Matches an existing line by ProductGuid when present, and otherwise by
                        // UserProductGuid.
                        if (orderProduct.ProductGuid != null)
                            existingProduct = doctorOrder.Products.FirstOrDefault(p => p.productGuid == orderProduct.ProductGuid);
                        else if (orderProduct.UserProductGuid != null)
                            existingProduct = doctorOrder.Products.FirstOrDefault(p => p.UserProductGuid == orderProduct.UserProductGuid);

                        var userProduct = (UserDB.UserProduct) null;

                        // Looks up the user product by its own guid first, then falls back to the
                        // first user product with the same catalogue guid.
                        if (orderProduct.UserProductGuid != null)
                            userProduct = SynchedBase<UserDB.UserProduct, UserDB.UserProductTable, UserDB.UserProductTable.Child>.Get(orderProduct.UserProductGuid);
                        if (userProduct == null && orderProduct.ProductGuid != null)
                            userProduct = SynchedBase<UserDB.UserProduct, UserDB.UserProductTable, UserDB.UserProductTable.Child>.FirstOrDefault(u => u.productGuid == orderProduct.ProductGuid);

                        MedicineDB.Product medProd = null;
                        if(orderProduct.ProductGuid != null)
                            medProd = MedicineDB.Base<MedicineDB.Product>.Get(orderProduct.ProductGuid);


                        // Skips the line when neither a user product nor a catalogue product
                        // exists locally.
                        if (medProd == null && userProduct == null)
                            continue;

                        if (existingProduct != null)
                        {
                            // An existing line is only renamed. The user product's name takes
                            // precedence over the catalogue title.
                            existingProduct.Name = userProduct?.Name ?? medProd?.Title;
                        }
                        else
                        {
                            // A new line is built from the user product when one was found, and
                            // otherwise from the catalogue product.
                            var orderProductToAdd = (userProduct != null) ? new OrderProduct(userProduct) : new OrderProduct(medProd);
                            doctorOrder.Products.Add(orderProductToAdd);
                        }
                    }

                    doctorOrder.SaveWithChildren();
                }

                // Returns every stored order, including ones absent from the server response,
                // which are left as loaded.
                return doctorOrders;

            }
            catch (Refit.ApiException)
            {
                // API errors give an empty list without logging.
                return new List<OrderHistoryItem>();
            }
            catch (Exception ex)
            {
                // Any other exception is logged and also gives an empty list.
                Logger.Log(ex);
                return new List<OrderHistoryItem>();
            }
        }
        
        [Ignore, JsonIgnore]
        public OrderStatusState ParsedState
        {
            get
            {
                // Only "positive" and "negative" map to their states. Any other value, null
                // included, reads as Neutral.
                switch (State)
                {
                    case "positive":
                        return OrderStatusState.Positive;
                    case "negative":
                        return OrderStatusState.Negative;
                    default:
                        return OrderStatusState.Neutral;
                }
            }
        }
    }
}
