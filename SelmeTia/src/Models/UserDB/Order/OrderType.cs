
/*
 * Maps an order type to its localized pharmacy label; types other than custom and photo give null.
 */
namespace SelmeTia.Models.UserDB.Order
{
    public static class OrderTypeExtensions
    {
        public static string Translated(this OrderType type)
        {
            switch (type)
            {
                case OrderType.Custom:
                    return PharmacyResources.OrderTypeCustom;
                case OrderType.Photo:
                    return PharmacyResources.OrderTypePhoto;
                default:
                    return null;
            }
        }
    }
}
