/*
 * Backs the order status screen for one stored order, picked by its id. The order is loaded with
 * its children on first use, and each section (header, contact info, status timeline, medicines or
 * photo) is created on first read and cached. Sections lists which of these the screen shows and
 * picks the photo or the medicine layout from the order type. Reload drops the cached order and
 * sections except the status section, whose OrderStates is reloaded in place.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SelmeTia.Models.UserDB.Order;
using SharedResources;
using Order = SelmeTia.Models.Helpers.Order;

namespace SelmeTia.ViewModels.OrderStatus
{
    public class OrderStatusViewModel : ViewModel
    {
        /// <summary>
        /// Shared by every instance: chooses whether the photo section carries PhotoBase64 or
        /// Photo.
        /// </summary>
        public static bool UseBase64Photos = false;


        OrderHistoryItem _order;

        /// <summary>
        /// Loads once via OrderHistoryItem.Get; if that returns null, nothing is cached and the
        /// next read tries again.
        /// </summary>
        OrderHistoryItem Order
        {
            get
            {
                if (_order == null)
                {
                    _order = OrderHistoryItem.Get(OrderId);
                    _order?.LoadChildren();
                }
                return _order;
            }
        }

        readonly int OrderId;
        public OrderStatusViewModel(int orderId)
        {
            OrderId = orderId;
        }

        public string Title => PharmacyResources.PharmacyOrderStatusTitle;
        public string ReorderButtonTitle => PharmacyResources.ReorderButtonTitle;

        public OrderStatusSection[] Sections => Type == OrderType.Photo ? PhotoSections : MedicineSections;

        /// <summary>
        /// Only Photo orders map to the photo layout; Custom, Linscriptum and every other type map
        /// to Medication.
        /// </summary>
        public OrderType Type
        {
            get
            {
                switch (Order.TypeOfOrder)
                {
                    case Models.OrderType.Custom:
                    case Models.OrderType.Linscriptum:
                        return OrderType.Medication;
                    case Models.OrderType.Photo:
                        return OrderType.Photo;
                    default:
                        return OrderType.Medication;
                }
            }
        }

        /// <summary>
        /// Reordering is offered for every type except Linscriptum; with no order loaded, the
        /// comparison is also true.
        /// </summary>
        public bool CanRepeat => Order?.TypeOfOrder != Models.OrderType.Linscriptum;

        static readonly OrderStatusSection[] PhotoSections = new OrderStatusSection[]
        {
            OrderStatusSection.Header,
            OrderStatusSection.ContactInfo,
            OrderStatusSection.OrderStates,
            OrderStatusSection.Photo
        };

        static readonly OrderStatusSection[] MedicineSections = new OrderStatusSection[]
        {
            OrderStatusSection.Header,
            OrderStatusSection.ContactInfo,
            OrderStatusSection.OrderStates,
            OrderStatusSection.Medicines
        };

        Section<Header> _headerSection;
        public Section<Header> HeaderSection {
            get {
                if (_headerSection == null)
                {
                    _headerSection = new Section<Header>
                    {
                        Title = AppResources.Header,
                        Content = Header.ForOrder(Order)
                    };
                }
                return _headerSection;
            }
        }

        Section<ContactInfo> _contactInfoSection;
        public Section<ContactInfo> ContactInfoSection
        {
            get
            {
                if (_contactInfoSection == null)
                {
                    // Built from the history item, so the card is read-only; the section title
                    // uses the card's resolved Name.
                    var contactInfo = new ContactInfo(Order);
                    _contactInfoSection = new Section<ContactInfo>
                    {
                        Title = contactInfo.Name,
                        Content = contactInfo
                    };
                }
                return _contactInfoSection;
            }
        }

        /// <summary>
        /// The OrderStates object keeps the history item it was given, and Reload refreshes that
        /// object rather than replacing it.
        /// </summary>
        Section<OrderStates> _statusSection;
        public Section<OrderStates> StatusSection {
            get {
                if (_statusSection == null)
                {
                    _statusSection = new Section<OrderStates>
                    {
                        Title = PharmacyResources.OrderStatusSectionTitle,
                        Content = new OrderStates(Order)
                    };
                }
                return _statusSection;
            }
        }

        Section<List<Medicine>> _medicineSection;
        public Section<List<Medicine>> MedicineSection
        {
            get
            {
                // Stays null for photo orders; otherwise the list holds one Medicine per product,
                // in product order.
                if (_medicineSection == null && Type == OrderType.Medication)
                {
                    _medicineSection = new Section<List<Medicine>>
                    {
                        Title = PharmacyResources.OrderedMedicationSectionTitle,
                        Content = new List<Medicine>()
                    };
                    foreach (var product in Order.Products)
                    {
                        _medicineSection.Content.Add(Medicine.ForOrderProduct(product));
                    }
                }
                return _medicineSection;
            }
        }


        Section<string> _photoSection;
        public Section<string> PhotoSection
        {
            get
            {
                // Stays null for orders that are not photo orders.
                if (_photoSection == null && Type == OrderType.Photo)
                {
                    _photoSection = new Section<string>
                    {
                        Title = PharmacyResources.Photo,
                        Content = UseBase64Photos ? Order.PhotoBase64 : Order.Photo
                    };
                }
                return _photoSection;
            }
        }

        /// <summary>
        /// Clearing the caches makes later reads rebuild from a freshly loaded order, while the
        /// kept status section refreshes its own order's statuses.
        /// </summary>
        public override async Task Reload()
        {
            _order = null;
            _headerSection = null;
            _contactInfoSection = null;
            _medicineSection = null;
            _photoSection = null;
            if (StatusSection?.Content != null)
            {
                await StatusSection.Content.Reload();
            }
        }

        /// <summary>
        /// The screen is read-only; this logs and returns a completed task.
        /// </summary>
        public override Task Save()
        {
            Logger.Log("OrderStatus view model does not allow saving");
            return Task.Delay(0);
        }
    }
}
