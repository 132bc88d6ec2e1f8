/*
 * Contract for a medicine the user keeps locally: its identity and link to a catalogue Product
 * through productGuid or articleGuid, display texts with nickname-adapted variants, dates, and
 * stock with its warning settings. It also holds the practitioner and prescriptions, and loads,
 * saves and deletes itself. GenerateOneTimeIntake passes it to IntakeHistoryProduct.SetProduct to
 * fill each history medicine.
 */
using System;
using System.Collections.Generic;
using SelmeTia.Models.Intakes;
using SelmeTia.Models.MedicineDB;
using SelmeTia.Models.UserDB.PersonalInfo;
using SelmeTia.Models.UserDB.Schedule;

namespace SelmeTia.Models.UserDB
{
    public interface ILocalUserProduct
    {
        string Id { get; set; }
        UserProductType Type { get; set; }
        string productGuid { get; set; }
        string articleGuid { get; set; }
        Product Product { get; }

        string Name { get; }
        string Nickname { get; set; }
        string Title { get; }
        string SubTitle { get; }
        string NicknameAdaptedTitle { get; }
        string NicknameAdaptedSubTitle { get; }
        string BrandLabelText { get; }
        string NameAtIntakeText { get; }
        string Strength { get; }
        string Form { get; }
        string Color { get; set; }
        string Note { get; set; }
        /// <summary>
        /// Unit is a method rather than a property because its text can depend on the quantity
        /// passed in.
        /// </summary>
        string Unit(float quantity);

        DateTime? DateAdded { get; set; }
        DateTime StartDate { get; set; }
        DateTime ExpirationDate { get; set; }

        float Stock { get; set; }
        StockNotificationType? StockNotificationType { get; set; }
        int? StockNotificationDays { get; set; }
        int? StockNotificationAmount { get; set; }

        PersonalInfoPractitioner Practitioner { get; set; }
        List<ILocalPrescription> Prescriptions { get; set; }

        void AddProduct(string productOrArticleGuid, UserProductType type);
        void LoadChild(UserProductTable.Child child);
        void LoadChildren();
        string Save();
        void Delete();
    }
}
