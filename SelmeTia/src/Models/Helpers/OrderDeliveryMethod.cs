/*
 * Where an order is delivered; Pharmacy is value 0, the default.
 */
namespace SelmeTia
{
    namespace Models.Helpers
    {
        public enum OrderDeliveryMethod
        {
            Pharmacy,
            Home,
            NursingHome
        }
    }
}
