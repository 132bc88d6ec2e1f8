/*
 * Stores one placed order in the local SQLite database with its status history and products, built
 * from one of three sources: an order info object, a composed order or a photo order. Statuses and
 * Products are separate rows linked by HistoryId. LoadChild reads them back, and SaveWithChildren
 * writes the order first and then stamps each child with the order's ID. Possible statuses are
 * kept as a JSON string in one column, not as rows. Title, CurrentStatus and CurrentState are
 * computed for display and are not stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;
using SelmeTia.Models.Helpers;

namespace SelmeTia.Models.UserDB.Order
{
    public class OrderHistoryItem : Base<OrderHistoryItem>, IOrderHistoryItem
    {
        private const string TableTitle = "OrderHistoryItem";

        /// <summary>
        /// Order identifier taken from the source order; it is separate from the integer ID that
        /// links child rows.
        /// </summary>
        public string Guid { get; set; }

        private DateTime _date;
        public DateTime Date
        {
            get
            {
                return _date;
            }
            
            set
            {
                _date = value;
            }
        }

        public string Comment { get; set; }

        public string UserinfoName { get; set; }

        public string UserinfoEmail { get; set; }

        public string UserinfoBirthdate { get; set; }

        public string UserinfoPatientNumber { get; set; }

        /// <summary>
        /// JSON text behind PossibleStatuses; this string, not the list, is the stored column.
        /// </summary>
        public string _serializedPossibleStatuses { get; set; }

        public string PatientNumber { get; set; }

        public string Email { get; set; }

        public bool SendCopy { get; set; }

        public string StreetName { get; set; }

        public int? HouseNumber { get; set; }

        public string HouseNumberAddition { get; set; }

        public string ZipCode { get; set; }

        public string CityName { get; set; }

        public string Gender { get; set; }

        public string PhotoBase64 { get; set; }

        public string PharmacyGuid { get; set; }

        public string PharmacyName { get; set; }

        public OrderType TypeOfOrder { get; set; }

        public string Photo { get; set; }

        /// <summary>
        /// Selects which related collection LoadChild fills.
        /// </summary>
        public enum Child
        {
            Statuses,
            Products
        }

        /// <summary>
        /// Both branches query child rows whose HistoryId equals this record's ID, so nothing is
        /// found until the record has been saved.
        /// </summary>
        public void LoadChild(Child child)
        {
            switch (child)
            {
                case Child.Statuses:
                    // Statuses is cached: once set, even by a constructor, it is not reloaded,
                    // while Products below is queried again on every call.
                    if (Statuses == null)
                    {
                        Statuses = Base<OrderStatus>.Where(s => s.HistoryId == ID).ToList();
                    }
                    return;
                case Child.Products:
                    Products = Base<OrderProduct>.Where(p => p.HistoryId == ID).ToList();
                    return;
            }
        }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<OrderStatus> Statuses { get; set; }

        /// <summary>
        /// Each get deserializes a new list, so changes made to the returned list are lost unless
        /// the list is assigned back.
        /// </summary>
        [Ignore]
        public List<OrderPossibleStatus> PossibleStatuses
        {
            get
            {
                // With no stored JSON, the setter stores an empty list first, so the getter
                // returns an empty list rather than null.
                if (_serializedPossibleStatuses == null)
                    PossibleStatuses = new List<OrderPossibleStatus>();
                return JsonConvert.DeserializeObject<List<OrderPossibleStatus>>(_serializedPossibleStatuses);
            }

            set
            {
				if (value == null)
				{
					_serializedPossibleStatuses = null;
				}
				else
				{
					_serializedPossibleStatuses = JsonConvert.SerializeObject(value);
				}
            }
        }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<OrderProduct> Products { get; set; }

        /// <summary>
        /// Display title chosen by order type: custom and Linscriptum orders show one product's
        /// name or a product count, photo orders show a fixed label, and other types give an empty
        /// string.
        /// </summary>
        [Ignore]
        public string Title
        {
            get
            {
                var title = "";
                switch (TypeOfOrder)
                {
                    case OrderType.Custom:
                    case OrderType.Linscriptum:
                        if (Products != null && Products.Count > 0)
                        {
                            // A count is used when there are several products or the only one has
                            // no name. For example, 3 products give "3 " plus the plural label,
                            // and one unnamed product gives "1 " plus the singular label.
                            if (Products?.Count > 1 || Products[0]?.Name == null)
                            {
                                title = Products.Count.ToString() + " " + (Products.Count == 1
                                            ? AppResources.Product
                                            : AppResources.Products);
                                
                            }
                            else
                            {
                                title = Products[0].Name;
                            }
                        }
                        break;
                    case OrderType.Photo:
                        title = AppResources.PhotoOrder;
                        break;
                }

                return title;
            }
        }

        /// <summary>
        /// Statuses must be non-null here. The latest status is taken to be the last one in the
        /// list, and an empty list yields null.
        /// </summary>
        [Ignore]
        public string CurrentStatus => Statuses.Count > 0 ? Statuses.Last().Status : null;

        [Ignore]
        public Models.Helpers.OrderStatusState CurrentState
        {
            get
            {
                // An empty status list is shown as the neutral state.
                if (Statuses.Count == 0)
                    return Models.Helpers.OrderStatusState.Neutral;
                return Statuses.Last().ParsedState;
            }
        }

		public OrderHistoryItem()
		{
        }

        /// <summary>
        /// Every save raises the placed-order event, including updates to an existing record.
        /// </summary>
        public override int Save()
        {
            SelmeTiaEvent.DidPlaceOrder();

            // ID is checked before base.Save so the test reflects whether the record was new. Only
            // in that case is a dashboard order card generated, after the save.
            bool viaShare = ID == 0;
            var result = base.Save();

            if (viaShare)
            {
                Controllers.Dashboard.DashboardCardFactory.GenerateOrderCard(this);
            }

            return result;
        }

        /// <summary>
        /// Returns the result of saving the order itself; the children's save results are not
        /// included.
        /// </summary>
        public int SaveWithChildren()
        {
            // The order is saved first so that the ID read afterwards is the one written into each
            // child's HistoryId.
            var result = Save();

            if (Products != null)
            {
                foreach (OrderProduct p in Products)
                {
                    p.HistoryId = ID;
                    p.Save();
                }
            }

            if (Statuses != null)
            {
                foreach (OrderStatus s in Statuses)
                {
                    s.HistoryId = ID;
                    s.Save();
                }
            }

            return result;
        }

        /// <summary>
        /// Builds a record from an order info object. A null product list becomes an empty list,
        /// but Statuses must be non-null because Select is called on it.
        /// </summary>
        public OrderHistoryItem(OrderInfo orderInfo, OrderType type)
        {
            Guid = orderInfo.OrderGuid;
            Date = orderInfo.CreatedAt;
            Products = new List<OrderProduct>();
            foreach (OrderInfoProduct p in orderInfo.Products ?? new List<OrderInfoProduct>())
            {
                Products.Add(new OrderProduct
                {
                    Name = p.Name,
                    productGuid = p.ProductGuid,
                    UserProductGuid = p.UserProductGuid
                });
            }
            // Each status is converted through the explicit cast operator of the status type.
            Statuses = orderInfo.Statuses.Select(s => (OrderStatus) s).ToList();
            // Assigning through the setter stores the list as JSON.
            PossibleStatuses = orderInfo.PossibleStatuses;
            TypeOfOrder = type;
            PharmacyGuid = orderInfo.PharmacyGuid;
            PharmacyName = orderInfo.PharmacyName;
            // A missing UserInfo leaves all four user fields null.
            UserinfoName = orderInfo.UserInfo?.Name;
            UserinfoEmail = orderInfo.UserInfo?.Email;
            UserinfoBirthdate = orderInfo.UserInfo?.DateOfBirth;
            UserinfoPatientNumber = orderInfo.UserInfo?.PatientNumber;
        }

        /// <summary>
        /// Builds a custom order record from a composed order. Patient must be non-null, while a
        /// missing Pharmacy leaves PharmacyName null.
        /// </summary>
        public OrderHistoryItem(string guid, Models.Helpers.Order order)
        {
            Guid = guid;
            Date = DateTime.Now;
            Products = order.SelectedMedicines;
            Statuses = new List<OrderStatus>();
            // The initial "ordered" status row is saved at once, before this record has an ID;
            // SaveWithChildren later sets its HistoryId and saves it again.
            var s = new OrderStatus(DateTime.Now, AppResources.OrderHistoryItemOrdered);
            s.Save();
            Statuses.Add(s);
            Comment = order.Comment;
            TypeOfOrder = OrderType.Custom;
            PharmacyGuid = order.PharmacyGuid;
            PharmacyName = order.Pharmacy?.Name;
            PatientNumber = order.Patient.PatientNumber;
            Email = order.Patient.Email;
            SendCopy = order.Patient.SendCopy;
            StreetName = order.Patient.StreetName;
            HouseNumber = order.Patient.HouseNumber;
            HouseNumberAddition = order.Patient.HouseNumberAddition;
            ZipCode = order.Patient.ZipCode;
            CityName = order.Patient.CityName;
            Gender = order.Patient._genderString;
        }

        /// <summary>
        /// Builds a photo order record with no products; the pharmacy name is passed in rather than
        /// read from the order.
        /// </summary>
        public OrderHistoryItem(string guid, PhotoOrder order, string pharmacyName)
        {
            Guid = guid;
            Date = DateTime.Now;
            Statuses = new List<OrderStatus>();
            var s = new OrderStatus(DateTime.Now, AppResources.OrderHistoryItemOrdered);
            s.Save();
            Statuses.Add(s);
            Comment = order.Comment;
            TypeOfOrder = OrderType.Photo;
            // Photo holds the file name and PhotoBase64 holds the photo data itself.
            Photo = order.PhotoFileName;
            PhotoBase64 = order.Photo;
            PharmacyGuid = order.PharmacyGuid;
            PharmacyName = pharmacyName;
        }

        /// <summary>
        /// Merges patient details, replacing each field only when the patient's value is non-null.
        /// For example, a null patient Name keeps the current UserinfoName. Gender, street, house
        /// number, zip and city land in the same fields the composed-order constructor fills.
        /// </summary>
        public void CopyFrom(Patient patientInfo)
        {
            UserinfoName = patientInfo.Name ?? UserinfoName;
            UserinfoBirthdate = patientInfo.DateOfBirth ?? UserinfoBirthdate;
            Gender = patientInfo._genderString ?? Gender;
            UserinfoEmail = patientInfo.Email ?? UserinfoEmail;
            UserinfoPatientNumber = patientInfo.PatientNumber ?? UserinfoPatientNumber;
            StreetName = patientInfo.StreetName ?? StreetName;
            HouseNumber = patientInfo.HouseNumber ?? HouseNumber;
            HouseNumberAddition = patientInfo.HouseNumberAddition ?? HouseNumberAddition;
            CityName = patientInfo.CityName ?? CityName;
            ZipCode = patientInfo.ZipCode ?? ZipCode;
        }
    }
}
