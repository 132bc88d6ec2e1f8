/*
 * Checks that the old form name "Injectie" is mapped to a new type whose Form is "injectie".
 */
using SelmeTia.Util;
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
    }
}
