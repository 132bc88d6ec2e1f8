/*
 * Builds ContactInfo view models around an order from OrderFor, and AccountService instances with
 * a made-up current user, then checks the validation messages and the login state.
 */
using SelmeTia.Api;
using SelmeTia.Models.Helpers;
using SelmeTia.Services.Account;
using SelmeTia.ViewModels;
using SelmeTia.ViewModels.OrderStatus;
using Xunit;

namespace SelmeTia.Tests
{
    // The input rules the account and the pharmacy order rest on (SelmeTiaExtensions, Statics).
    public class ExtensionRuleTests
    {
        [Fact]
        public void APharmacyOrderNeedsABsnThatPassesTheElevenProof()
        {
            var contact = new ContactInfo(OrderFor("anna@example.nl"), ContactInfoType.Person, ViewModelOrderType.SelmeTia);
            Assert.True(contact.IsInEditMode);

            // The eleven proof weighs the digits 9 down to 2 and the last one by -1. For 123456789
            // that sum is 147, which leaves 4 after dividing by 11, so the BSN fails.
            contact.BSN = "123456789";
            Assert.False(contact.HasValidInput());
            Assert.Equal("Voer uw BSN in", contact.BSNError);

            // For 111222333 the weighted sum is 66, a multiple of 11, so the BSN passes and the
            // error clears.
            contact.BSN = "111222333";
            Assert.True(contact.HasValidInput());
            Assert.Null(contact.BSNError);
        }

        [Fact]
        public void AnEmailAddressNeedsADomain()
        {
            // A user is logged in only with an e-mail address as username (the anonymous account's is a guid).
            Assert.True(new AccountService(null, new CurrentApiUser { Username = "anna@example.nl" }).IsLoggedIn());
            // The username here is a guid, as the anonymous account's is, so the user is not
            // logged in.
            Assert.False(new AccountService(null, new CurrentApiUser { Username = "5f0c2a9e-7d1b-4c3e-9a8f-2b6d4e1c0a7f" }).IsLoggedIn());

            // An order by e-mail.
            var contact = new ContactInfo(OrderFor("anna@example"), ContactInfoType.Person, ViewModelOrderType.Email);

            Assert.True(contact.IsInEditMode);
            // "anna@example" has no part after a dot in its domain, so the e-mail order flags it
            // at once in edit mode.
            Assert.Equal("Voer een gelding e-mailadres in", contact.EmailError);
        }

        /// <summary>
        /// Fills in every patient field except the BSN, so the BSN decides whether the input is
        /// valid.
        /// </summary>
        private static Order OrderFor(string email)
        {
            var order = new Order();
            order.Patient.FirstName = "Anna";
            order.Patient.LastName = "de Vries";
            order.Patient.Email = email;
            order.Patient.DateOfBirth = "01-02-1960";
            return order;
        }
    }
}
