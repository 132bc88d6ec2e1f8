using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelmeTia.Api;
using SelmeTia.Models.UserDB;
using SelmeTia.Models.UserDB.Order;
using SelmeTia.Models.UserDB.PersonalInfo;
using Order = SelmeTia.Models.Helpers.Order;

namespace SelmeTia.ViewModels
{
    /// <summary>
    ///     The order wizard: choose the medicines to order (or repeat an earlier order), check the overview and send it to the pharmacy.
    /// </summary>
    public class NewOrderViewModel : ViewModel
    {
        /// <summary>
        /// Set when a placed order is repeated. Then the medicine selection is skipped and the
        /// overview is built from that order's history item.
        /// </summary>
        readonly ViewModelOrderType _orderType;
        readonly int? _previousOrderId;

        public NewOrderViewModel(ViewModelOrderType orderType, int? previousOrderId)
        {
            _orderType = orderType;
            _previousOrderId = previousOrderId;
        }

        public ViewModelOrderType OrderType => _orderType;

        /// <summary>
        ///     A repeated order goes straight to the overview; a new one starts with choosing medicines.
        /// </summary>
        public bool ShowMedicineSelectionSection => !_previousOrderId.HasValue;

        public MedicineSelectionPage MedicineSelectionPage { get; private set; }

        public OverviewPage OverviewPage { get; private set; }

        public override Task Reload()
        {
            // The selection page is created once and refreshed on every reload. The overview of a
            // repeated order is built only on the first reload, so a later reload keeps what the
            // user entered.
            if (ShowMedicineSelectionSection)
            {
                if (MedicineSelectionPage == null)
                {
                    MedicineSelectionPage = new MedicineSelectionPage();
                }

                MedicineSelectionPage.Update(false);
            }
            else if (OverviewPage == null)
            {
                var historyItem = OrderHistoryItem.Get(_previousOrderId.Value);
                // If no history item has that id, OverviewPage stays null and SendOrder answers
                // with the "choose medicines" message.
                if (historyItem != null)
                {
                    // Loads the products before the Order is built from the history item.
                    historyItem.LoadChild(OrderHistoryItem.Child.Products);
                    var order = new Order(historyItem);
                    SetPharmacy(order);
                    OverviewPage = new OverviewPage(order, _orderType);
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        ///     Adds the medicines the user added while ordering, selected.
        /// </summary>
        public void UpdateMedicines()
        {
            if (MedicineSelectionPage == null)
            {
                MedicineSelectionPage = new MedicineSelectionPage();
            }

            MedicineSelectionPage.Update(true);
        }

        public bool HasMedicinesSelected()
        {
            if (MedicineSelectionPage == null)
                return false;

            // A comment with no medicines also counts as a selection, as it does in
            // OverviewPage.MissingInput.
            return MedicineSelectionPage.SelectedMedicines.Any() || !string.IsNullOrWhiteSpace(MedicineSelectionPage.Comment);
        }

        /// <summary>
        ///     Makes the order of the selected medicines and the overview that shows it.
        /// </summary>
        public void ProcessCheckedMedicines()
        {
            // Needs MedicineSelectionPage, so Reload or UpdateMedicines must run first. A null
            // comment becomes "".
            var selected = MedicineSelectionPage.SelectedMedicines.Select(m => m.Product).ToList();
            var order = new Order(selected, MedicineSelectionPage.Comment ?? "");
            SetPharmacy(order);
            OverviewPage = new OverviewPage(order, _orderType);
        }

        /// <summary>
        /// With no selected pharmacy, both fields become null and SendOrder refuses to send.
        /// </summary>
        static void SetPharmacy(Order order)
        {
            var pharmacy = PersonalInfo.Instance.SelectedPharmacy;
            order.Pharmacy = pharmacy;
            order.PharmacyGuid = pharmacy?.Guid;
        }

        /// <summary>
        ///     Sends the order to the pharmacy and keeps it in the order history.
        /// </summary>
        /// <returns>Whether it was sent, and the title and message to show the user.</returns>
        public async Task<(bool success, string title, string message)> SendOrder()
        {
            if (OverviewPage == null)
                return (false, "Bestelling niet verstuurd", "Kies eerst de medicijnen die u wilt bestellen.");

            var missing = OverviewPage.MissingInput;
            if (missing != null)
                return (false, "Bestelling niet verstuurd", missing);

            var order = OverviewPage.Order;
            // Read again here, so a pharmacy chosen after the overview was built is the one used.
            SetPharmacy(order);
            if (order.PharmacyGuid == null)
                return (false, "Bestelling niet verstuurd", "Kies eerst uw apotheek.");

            // Writes the contact, address and comment input into the order before it is sent.
            OverviewPage.FillOrder();

            try
            {
                var response = await MedApi.Instance().PlaceOrder(order);

                // The history item is saved only after PlaceOrder returns without throwing. It is
                // saved even when the response or its OrderId is null.
                var historyItem = new OrderHistoryItem(response?.OrderId, order);
                historyItem.SaveWithChildren();
                PersonalInfo.Instance.Save();

                return (true, "Bestelling verstuurd", "Uw bestelling is verstuurd naar " + (order.Pharmacy?.Name ?? "uw apotheek") + ". U kunt de status volgen bij uw bestellingen.");
            }
            catch (Exception e)
            {
                // Any exception here returns the failure result, including one from saving the
                // history after the send went through.
                Logger.Log(e);
                return (false, "Bestelling niet verstuurd", "Uw bestelling kon niet worden verstuurd. Controleer uw internetverbinding en probeer het opnieuw.");
            }
        }

        public override Task Save()
        {
            // Keeps the overview input in the order without sending it.
            OverviewPage?.FillOrder();
            return Task.CompletedTask;
        }
    }
}
