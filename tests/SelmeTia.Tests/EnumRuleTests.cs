using SelmeTia.Models;
using SelmeTia.Models.UserDB.Order;
using Xunit;

namespace SelmeTia.Tests
{
    public class EnumRuleTests
    {
        [Fact]
        public void OrderTypeTextComesFromThePharmacyResourcesAndLinscriptumHasNone()
        {
            Assert.Equal(PharmacyResources.OrderTypeCustom, OrderType.Custom.Translated());
            Assert.Equal(PharmacyResources.OrderTypePhoto, OrderType.Photo.Translated());
            Assert.Null(OrderType.Linscriptum.Translated());
        }
    }
}
