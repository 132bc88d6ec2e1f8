/*
 * Turns an ordered product into a row of the medicine list: blank colors become null, and
 * Description joins form and strength, then the brand. For example, "Tablet", "10 mg" and "B" give
 * "Tablet 10 mg, B".
 */
using SelmeTia.Models.UserDB.Order;

namespace SelmeTia.ViewModels.OrderStatus
{
    public struct Medicine
    {
        public string UserProductId;

        public string Title;
        public string Color;
        public string Description;

        public static Medicine ForOrderProduct(OrderProduct product)
        {
            return new Medicine
            {
                UserProductId = product.UserProductGuid,
                Title = product.Name,
                Color = string.IsNullOrWhiteSpace(product.Color) ? null : product.Color,
                Description = product.RealForm + " " + product.Strength + ", " + product.Brand,
            };
        }
    }
}
