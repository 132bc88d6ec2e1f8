/*
 * Builds the title and order-type text for the top of the order status screen, from a history
 * item, a pharmacy or a helper Order. When no pharmacy name is available, the YourPharmacy
 * resource is used, and the type defaults to "Eigen invoer".
 */
using SelmeTia.Api;
using SelmeTia.Models.UserDB.Order;

namespace SelmeTia.ViewModels.OrderStatus
{
    public struct Header
    {
        public string Title, Type;

        public static Header ForOrder(OrderHistoryItem order)
        {
            return new Header
            {
                Title = string.IsNullOrEmpty(order.PharmacyName) ? PharmacyResources.YourPharmacy : order.PharmacyName,
                Type = order.TypeOfOrder.Translated()
            };
        }
        public static Header ForPharmacy(Pharmacy pharmacy, string type = "Eigen invoer")
        {
            return new Header
            {
                Title = pharmacy.Name,
                Type = type
            };
        }
        /// <summary>
        /// A null Pharmacy gives a null name through ?., so the fallback title applies.
        /// </summary>
        public static Header ForOrder(SelmeTia.Models.Helpers.Order order, string type = "Eigen invoer")
        {
            return new Header
            {
                Title = string.IsNullOrEmpty(order.Pharmacy?.Name) ? PharmacyResources.YourPharmacy : order.Pharmacy.Name,
                Type = type
            };
        }
    }
}
