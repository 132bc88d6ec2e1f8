/*
 * Builds the overview screen from a Models.Helpers.Order. The constructor makes the five sections
 * once, each from the order's state at that moment, and hides the address for an e-mail order.
 * Sections gives the order in which the screen shows them. Before sending, MissingInput is checked
 * first; only then does FillOrder copy the entered person, address and comment back into the same
 * order object, which the page keeps and never replaces.
 */
using System.Collections.Generic;
using SelmeTia.ViewModels.OrderStatus;
using Order = SelmeTia.Models.Helpers.Order;

namespace SelmeTia.ViewModels
{
    /// <summary>
    ///     The last page of the order wizard: the pharmacy, the patient, the address, the medicines and a comment, before sending.
    /// </summary>
    public class OverviewPage
    {
        public Order Order { get; }

        readonly ViewModelOrderType _orderType;

        public OverviewPage(Order order, ViewModelOrderType orderType)
        {
            Order = order;
            _orderType = orderType;

            HeaderSection = new Section<Header>
            {
                Title = "Apotheek",
                Content = Header.ForOrder(order)
            };

            // Person and address are two ContactInfo objects over the same order, told apart by
            // ContactInfoType, and each supplies its own section title.
            var person = new ContactInfo(order, ContactInfoType.Person, orderType);
            ContactInfoSection = new Section<ContactInfo>
            {
                Title = person.Title,
                Content = person
            };

            var address = new ContactInfo(order, ContactInfoType.Address, orderType);
            // Hidden also makes MissingInput and FillOrder skip the address, so an e-mail order
            // needs no valid address.
            AddressSection = new Section<ContactInfo>
            {
                Title = address.Title,
                Content = address,
                Hidden = orderType == ViewModelOrderType.Email
            };

            var medicines = new List<SelmeTia.ViewModels.OrderStatus.Medicine>();
            // An order without SelectedMedicines gives an empty list instead of failing, so
            // MissingInput can still count it.
            foreach (var product in order.SelectedMedicines ?? new List<Models.UserDB.Order.OrderProduct>())
            {
                medicines.Add(SelmeTia.ViewModels.OrderStatus.Medicine.ForOrderProduct(product));
            }

            MedicineSection = new Section<List<SelmeTia.ViewModels.OrderStatus.Medicine>>
            {
                Title = "Te bestellen medicijnen",
                Content = medicines
            };

            // A null order comment becomes an empty string, so the comment field and the blank
            // check in MissingInput get a string.
            CommentsSection = new Section<string>
            {
                Title = "Opmerkingen",
                Content = order.Comment ?? ""
            };
        }

        /// <summary>
        ///     The sections in the order they are shown; an e-mail order has no address.
        /// </summary>
        public OrderOverViewSection[] Sections
        {
            get
            {
                if (_orderType == ViewModelOrderType.Email)
                {
                    return new[]
                    {
                        OrderOverViewSection.Header,
                        OrderOverViewSection.CustomerInfo,
                        OrderOverViewSection.Medicines,
                        OrderOverViewSection.Comments
                    };
                }

                return new[]
                {
                    OrderOverViewSection.Header,
                    OrderOverViewSection.CustomerInfo,
                    OrderOverViewSection.Address,
                    OrderOverViewSection.Medicines,
                    OrderOverViewSection.Comments
                };
            }
        }

        public Section<Header> HeaderSection { get; }

        public Section<ContactInfo> ContactInfoSection { get; }

        public Section<ContactInfo> AddressSection { get; }

        public Section<List<SelmeTia.ViewModels.OrderStatus.Medicine>> MedicineSection { get; }

        public Section<string> CommentsSection { get; }

        /// <summary>
        ///     The message of what is still missing before the order can be sent, or null when it can be sent.
        /// </summary>
        public string MissingInput
        {
            get
            {
                // This fails only when there are no medicines and the comment is blank, so an
                // order with just a free-text comment passes. The checks run in this order, and
                // only the first failing one's message is returned.
                if (MedicineSection.Content.Count == 0 && string.IsNullOrWhiteSpace(CommentsSection.Content))
                    return "Kies ten minste één medicijn om te bestellen.";
                if (!ContactInfoSection.Content.HasValidInput())
                    return "Vul uw persoonsgegevens volledig in.";
                if (!AddressSection.Hidden && !AddressSection.Content.HasValidInput())
                    return "Vul uw adresgegevens volledig in.";
                return null;
            }
        }

        /// <summary>
        ///     Writes what the user entered on this page into the order.
        /// </summary>
        public void FillOrder()
        {
            ContactInfoSection.Content.FillOrder(Order);
            if (!AddressSection.Hidden)
            {
                AddressSection.Content.FillOrder(Order);
            }

            // The comment may have been edited on this page, so it is written back even if it came
            // from the order.
            Order.Comment = CommentsSection.Content ?? "";
        }
    }
}
