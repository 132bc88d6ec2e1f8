using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using SQLite;
using Xunit;

namespace SelmeTia.Tests
{
    // The pharmacy on the phone against the server stand-in: choosing one and seeing what it offers, ordering medicines
    // through the wizard (the account it asks for registered on the way), the order's status up to delivered, and an
    // order without medicines refused.
    [Collection("Phone"), SwitchOffPhones]
    public class PharmacyJobTests : IDisposable
    {
        private const string Linde = "5f1c2a3e-8d41-4b7a-9c21-0a6f3e1d2b01";
        private const string PhoneNumber = "+31612345678";
        private readonly string _syncUrl = Environment.GetEnvironmentVariable("SELMETIA_SYNC_URL");
        // the pharmacy moves an order on by one status a second
        private readonly ServerStandIn _server = ServerStandIn.WithOrderStepSeconds(1);

        public void Dispose()
        {
            _server.Dispose();
            Environment.SetEnvironmentVariable("SELMETIA_SYNC_URL", _syncUrl);
        }

        [Fact]
        public void AChosenPharmacyShowsWhatItOffersAndTheServerKnowsIt()
        {
            var phone = PhoneSession.PointedAt(_server);

            var screen = ChooseLinde(phone);

            Assert.Contains("txtName TextView \"Apotheek De Linde\"", screen);
            Assert.Contains("txtCardContent TextView \"Herhaalrecepten bestelt u voor 12:00 uur", screen);
            Assert.Contains("TextView \"Bestellingen\"", screen);
            var userInfo = Account("UserInfo");
            Assert.Equal(Linde, (string)userInfo["pharmacy"]);
            Assert.Equal(new[] { "selmetia_repeat" }, userInfo["pharmacy_services"].AsArray().Select(s => (string)s));
        }

        [Fact]
        public void AnOrderedMedicineReachesThePharmacyAndItsStatusIsFollowedToDelivered()
        {
            var phone = PhoneSession.PointedAt(_server);
            ChooseLinde(phone);
            var email = "bestel." + Guid.NewGuid().ToString("N").Substring(0, 8) + "@voorbeeld.nl";
            StartOrderWithAccount(phone, email);

            FillPanadolOrder(phone, email);
            phone.Do("type etComments \"Graag bezorgen\"");
            phone.Do("tap btn_order");
            Assert.Contains("\"Uw bestelling is verstuurd naar Apotheek De Linde.", phone.WaitFor("\"Bestelling verstuurd\""));
            phone.Do("tap \"OK\"");

            var order = State()["Orders"].AsArray().Single();
            Assert.Equal(Linde, (string)order["PharmacyGuid"]);
            Assert.Equal("Panadol Paracetamol", (string)order["Order"]["medicines"][0]["name"]);
            Assert.Equal("Jansen", (string)order["Order"]["patient"]["lastName"]);
            Assert.Equal("01-05-1960", (string)order["Order"]["patient"]["dateOfBirth"]);

            // the pharmacy takes its steps; the orders tab asks for the statuses when it opens
            Thread.Sleep(4000);
            phone.Do("menu action_home");
            phone.Do("menu action_pharmacy");
            phone.Do("tap \"Bestellingen\"");
            var screen = phone.WaitFor("Afgeleverd\"");
            Assert.Matches("txtTitle TextView \"Paracetamol\"\\s+txtSubtitle TextView \".* - Afgeleverd\"", screen);
            Assert.Contains("txtStatus TextView \"Afgeleverd\"", phone.Do("item recyclerView_orderlist 1"));
            using (var db = new SQLiteConnection(UserDatabase(phone, "local"), SQLiteOpenFlags.ReadOnly))
            {
                Assert.Equal((string)order["Guid"], db.ExecuteScalar<string>("select Guid from OrderHistoryItem"));
                Assert.Equal(4, db.ExecuteScalar<int>("select count(*) from OrderStatus"));
            }
        }

        [Fact]
        public void AnEZorgOrderGoesWithTheChosenDeliveryMethod()
        {
            var phone = PhoneSession.PointedAt(_server);
            phone.Do("menu action_pharmacy");
            phone.Do("tap btnChooseChooseOtherSelmeTiaPharmacyFromFeatureDescription");
            phone.WaitFor("\"Apotheek Centrum\"");
            phone.Do("type search Centrum");
            phone.Do("item lvPharmacies 0");
            phone.Do("tap btnPharmacySelect");
            phone.Do("menu action_home");
            phone.Do("menu action_pharmacy");
            var email = "zorg." + Guid.NewGuid().ToString("N").Substring(0, 8) + "@voorbeeld.nl";
            StartOrderWithAccount(phone, email, "Apotheek Centrum");
            FillPanadolOrder(phone, email);
            Assert.Contains("android:text1 TextView \"Thuis bezorgen\"", phone.Do("item spDeliveryType 1"));

            phone.Do("tap btn_order");

            phone.WaitFor("\"Bestelling verstuurd\"");
            Assert.Equal("H", (string)State()["Orders"].AsArray().Single()["Order"]["location"]);
        }

        [Fact]
        public void AnOrderWithoutMedicinesIsNotSent()
        {
            var phone = PhoneSession.PointedAt(_server);
            ChooseLinde(phone);
            StartOrderWithAccount(phone, "leeg." + Guid.NewGuid().ToString("N").Substring(0, 8) + "@voorbeeld.nl");

            var screen = phone.Do("tap btnNext");

            Assert.Contains("TextView \"Selecteer ten minste één medicijn om te bestellen.\"", screen);
            Assert.Contains("HeaderType TextView \"Eigen invoer\"", phone.Do("tap \"OK\""));
            Assert.Empty(State()["Orders"].AsArray());
        }

        // The pharmacy tab's chooser: the list from the server, searched, Apotheek De Linde set up; back on the tab.
        private static string ChooseLinde(PhoneSession phone)
        {
            phone.Do("menu action_pharmacy");
            phone.Do("tap btnChooseChooseOtherSelmeTiaPharmacyFromFeatureDescription");
            Assert.Contains("txtPharmacyName TextView \"Apotheek Centrum\"", phone.WaitFor("\"Apotheek De Linde\""));
            var found = phone.Do("type search Linde");
            Assert.DoesNotContain("Apotheek Centrum", found);
            Assert.Contains("tvPharmacyInfoAddress TextView \"Lindelaan 12 Utrecht\"", phone.Do("item lvPharmacies 0"));
            // the services it offers to switch, and the setting one of them asks for
            var settings = phone.WaitFor("\"Telefoonnummer\"");
            Assert.Contains("txtTitle TextView \"Herinneringen van de apotheek\"", settings);
            Assert.Contains("txtSubtitle TextView \"Nog niet ingevuld (verplicht)\"", settings);
            Assert.DoesNotContain("\"Telefoonnummer\"", phone.Do("item rvPharmacyServices 0 swToggle"));
            phone.Do("tap btnPharmacySelect");
            // the settings keep the choice on a worker thread while the tab gets the result: the tab opened again shows it
            phone.Do("menu action_home");
            phone.Do("menu action_pharmacy");
            return phone.WaitFor("txtCardContent");
        }

        // A new order from the orders tab; the wizard asks for an account, which the user registers (the mailed link,
        // the SMS code, a password) and is back in the wizard.
        private void StartOrderWithAccount(PhoneSession phone, string email, string pharmacy = "Apotheek De Linde")
        {
            phone.Do("tap \"Bestellingen\"");
            Assert.Contains("dialog AlertDialog \"Account nodig\"", phone.Do("tap btn_new_order"));
            phone.Do("tap \"Inloggen\"");
            phone.Do("tap input_text");
            phone.Do("answer cancel");
            phone.Do("type input_text " + email);
            Assert.Contains("\"Bevestig uw e-mailadres\"", phone.Do("tap \"Doorgaan\""));
            _server.OpenVerificationLink(email).Wait();
            phone.WaitFor("\"Uw telefoonnummer\"");
            phone.Do("tap input_text");
            phone.Do("answer cancel");
            phone.Do("type input_text 0612345678");
            phone.Do("tap \"Volgende\"");
            Assert.Contains("\"Kies een wachtwoord\"", phone.Do("sms uw SelmeTia-code is " + _server.TakeCode(PhoneNumber)));
            phone.Do("type \"Wachtwoord\" Geheim123");
            phone.Do("type \"Herhaal wachtwoord\" Geheim123");
            phone.Do("tap \"Account aanmaken\"");
            var wizard = phone.WaitFor("HeaderTitle TextView");
            Assert.StartsWith("== CustomOrderActivity", wizard);
            Assert.Contains("HeaderTitle TextView \"" + pharmacy + "\"", wizard);
        }

        // In the wizard: Panadol chosen from the medicine database, then the contact and address of the overview
        // filled in, the birth date from its picker.
        private static void FillPanadolOrder(PhoneSession phone, string email)
        {
            phone.Do("tap no_meds_btn");
            phone.Do("tap \"Zoeken in de medicijnendatabase\"");
            phone.Do("type searchInput paracetamol");
            phone.Do("item list 1");
            var screen = phone.Do("tap \"Panadol - Paracetamol 500 mg tablet\"");
            Assert.Matches("txtMedName TextView \"Panadol\"(.*\\n)*?.*cbMedicine CheckBox \\[x\\]", screen);
            screen = phone.Do("tap btnNext");
            Assert.Contains("txtTitle TextView \"Paracetamol\"", screen);
            foreach (var field in new[] { "tilFirstName Jan", "tilLastName Jansen", "tilEmail " + email, "tilBSN 123456782",
                "tilStreetName Dorpsstraat", "tilHouseNumber 5", "tilZipCode 3511AB", "tilCity Utrecht" })
            {
                phone.Do("type " + field);
            }
            phone.Do("type tilDOB \"\"");
            phone.Do("date 1960-05-01");
        }

        private JsonNode State() => JsonNode.Parse(File.ReadAllText(Path.Combine(_server.DataFolder, "state.json")));

        // A field of the stand-in's one account (the phone's).
        private JsonNode Account(string field) => State()["Accounts"].AsObject().Single().Value[field];

        private static string UserDatabase(PhoneSession phone, string kind)
        {
            return Directory.GetFiles(Path.Combine(phone.DataFolder, "Documents"), "User_*_" + kind + ".sqlite")
                .OrderBy(File.GetLastWriteTimeUtc).Last();
        }
    }
}
