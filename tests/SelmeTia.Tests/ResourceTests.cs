using SelmeTia.Util;
using SmartFormat;
using Xunit;

namespace SelmeTia.Tests
{
    public class ResourceTests
    {
        [Fact]
        public void OldInjectionFormBecomesInjectionThroughAppResources()
        {
            var type = MedicineFormUnitType.OldFormToNewType("Injectie");

            Assert.Equal("injectie", type.Form);
        }

        [Fact]
        public void StockDaysMessageFromDashboardResourcesPicksThePluralForm()
        {
            Assert.Equal("U heeft nog Paracetamol voor 1 dag.", Smart.Format(DashboardResources.StockLeftBodyDays, 1, "Paracetamol"));
            Assert.Equal("U heeft nog Paracetamol voor 3 dagen.", Smart.Format(DashboardResources.StockLeftBodyDays, 3, "Paracetamol"));
        }
    }
}
