/*
 * Holds one card of an order's contact details, either the person section or the address section,
 * for display and editing. One constructor fills it from a past order's history record, falling
 * back to the shared PersonalInfo singleton for name, email and birth date. The other copies one
 * section from a live Order and turns edit mode on when HasValidInput fails. While edit mode is
 * on, changed field setters also write through to PersonalInfo.Instance, and the name setters
 * rebuild Name from it. FillOrder copies the same section back into the order.
 */
using System;
using System.Globalization;
using SelmeTia.Models;
using SelmeTia.Models.Helpers;
using SelmeTia.Models.UserDB.Order;
using SelmeTia.Models.UserDB.PersonalInfo;
using static SelmeTia.SelmeTiaExtensions;
using static SelmeTia.Statics;

namespace SelmeTia.ViewModels.OrderStatus
{
    public class ContactInfo
    {
        /// <summary>
        /// Selects which section this card covers; every Editable flag, HasValidInput, Title, Icon
        /// and FillOrder branch on it.
        /// </summary>
        ContactInfoType _type;
        /// <summary>
        /// Order channel that decides which fields are required or editable, for example whether
        /// BSN is asked for.
        /// </summary>
        ViewModelOrderType _orderType;

        /// <summary>
        /// Only the Order constructor sets this, so cards built from history records stay
        /// read-only.
        /// </summary>
        public bool ShowEditable = false;
        public bool EditableName => IsInEditMode && _type == ContactInfoType.Person;
        public bool EditableEmail => IsInEditMode && _type == ContactInfoType.Person;
        public bool EditableDateOfBirth => IsInEditMode && _type == ContactInfoType.Person;
        /// <summary>
        /// The customer number can be edited for every order type except SelmeTia.
        /// </summary>
        public bool EditableCustomerId => IsInEditMode && _type == ContactInfoType.Person && _orderType != ViewModelOrderType.SelmeTia;
        public bool EditableGender => IsInEditMode && _type == ContactInfoType.Person;
        /// <summary>
        /// BSN is both editable and required for every order type except Email, matching the BSN
        /// check in HasValidInput and BSNError.
        /// </summary>
        public bool EditableBSN => IsInEditMode && _type == ContactInfoType.Person && _orderType != ViewModelOrderType.Email;
        public bool RequiredBSN => IsInEditMode && _type == ContactInfoType.Person && _orderType != ViewModelOrderType.Email;
        public bool EditableEmailCopy => IsInEditMode && _type == ContactInfoType.Person && _orderType == ViewModelOrderType.Email;

        public bool EditableAddress => IsInEditMode && _type == ContactInfoType.Address;
        /// <summary>
        /// The delivery method is offered only on address cards of Ezorg orders.
        /// </summary>
        public bool EditableDeliveryMethod => IsInEditMode && _type == ContactInfoType.Address && _orderType == ViewModelOrderType.Ezorg;

        /// <summary>
        /// Display labels for the delivery choices, taken from resources so they follow the app
        /// language.
        /// </summary>
        public readonly string[] DeliveryMethods = { PharmacyResources.Pharmacy, PharmacyResources.Home, PharmacyResources.RetirementHome };

        /// <summary>
        /// Builds a display-only card from a past order; ShowEditable and _orderType keep their
        /// defaults.
        /// </summary>
        public ContactInfo(OrderHistoryItem historyItem)
        {
            Name = historyItem.UserinfoName ?? PersonalInfo.Instance.FullName;
            Email = historyItem.UserinfoEmail ?? PersonalInfo.Instance.Email;
            // The fallback birth date uses the same dd-MM-yyyy text format that the Birthdate
            // setter parses.
            Birthdate = historyItem.UserinfoBirthdate ?? PersonalInfo.Instance.BirthDate.ToString("dd-MM-yyyy");
            PatientNumber = historyItem.UserinfoPatientNumber;
            StreetName = historyItem.StreetName;
            HouseNumber = historyItem.HouseNumber;
            HouseNumberAddition = historyItem.HouseNumberAddition;
            ZipCode = historyItem.ZipCode;
            CityName = historyItem.CityName;
            SendCopy = historyItem.SendCopy;
            Gender = historyItem.Gender;
        }

        /// <summary>
        /// Copies only the section selected by type from the order; fields of the other section
        /// stay null.
        /// </summary>
        public ContactInfo(Models.Helpers.Order order, ContactInfoType type, ViewModelOrderType orderType)
        {
            _type = type;

            ShowEditable = true;
            _orderType = orderType;

            // IsInEditMode is still false here, so these assignments go through the setters
            // without touching PersonalInfo.Instance.
            if (type == ContactInfoType.Person)
            {
                Name = order.Patient.Name;
                FirstName = order.Patient.FirstName;
                MiddleName = order.Patient.MiddleName;
                LastName = order.Patient.LastName;
                Email = order.Patient.Email;
                Birthdate = order.Patient.DateOfBirth;
                PatientNumber = order.Patient.PatientNumber;
                SendCopy = order.Patient.SendCopy;
                Gender = order.Patient._genderString;
            }

            if (type == ContactInfoType.Address)
            {
                StreetName = order.Patient.StreetName;
                HouseNumber = order.Patient.HouseNumber;
                HouseNumberAddition = order.Patient.HouseNumberAddition;
                ZipCode = order.Patient.ZipCode;
                CityName = order.Patient.CityName;
                DeliveryMethod = order.DeliveryMethod;
            }

            // This must come after the fields are loaded: the card opens in edit mode only when
            // the loaded data fails validation.
            IsInEditMode = !HasValidInput();
        }

        /// <summary>
        /// Checks the required fields for the current section and order type. Combinations without
        /// a case, such as an address card on an Email order, fall through and count as valid.
        /// </summary>
        public bool HasValidInput()
        {
            if (_type == ContactInfoType.Address)
            {
                switch (_orderType)
                {
                    // HouseNumber is turned into text so that a missing number (null) fails the
                    // same check as an empty string.
                    case ViewModelOrderType.Ezorg: return IsAllEntered(new[] { StreetName, HouseNumber?.ToString(), ZipCode, CityName });
                    case ViewModelOrderType.SelmeTia: return IsAllEntered(new[] { StreetName, HouseNumber?.ToString(), ZipCode, CityName });
                }
            }
            else if(_type == ContactInfoType.Person)
            {
                switch (_orderType)
                {
                    // Email orders leave BSN out of the check; Ezorg and SelmeTia also require a
                    // valid BSN.
                    case ViewModelOrderType.Email: return IsAllEntered(new[] { FirstName, LastName, Email, Birthdate }) && IsValidEmail(Email);
                    case ViewModelOrderType.Ezorg: return IsAllEntered(new[] { FirstName, LastName, Email, Birthdate, BSN }) && IsValidEmail(Email) && IsValidBSN(BSN);
                    case ViewModelOrderType.SelmeTia: return IsAllEntered(new[] { FirstName, LastName, Email, Birthdate, BSN }) && IsValidEmail(Email) && IsValidBSN(BSN);
                }
            }
            return true;
        }

        /// <summary>
        /// True when no entry is null or whitespace; Array.TrueForAll returns true for an empty
        /// array and throws for a null array.
        /// </summary>
        public bool IsAllEntered(string[] inputFields)
        {
            return Array.TrueForAll(inputFields, input => !input.IsNullOrWhiteSpace());
        }

        /// <summary>
        /// Outside edit mode a person card shows the person's name as its heading. An address card
        /// uses the delivery heading only for SelmeTia orders that are not being edited.
        /// </summary>
        public string Title
        {
            get
            {
                switch (_type)
                {
                    case ContactInfoType.Person: return IsInEditMode ? "Persoonsgegevens" : Name;
                    case ContactInfoType.Address: return IsInEditMode || _orderType != ViewModelOrderType.SelmeTia? "Adresgegevens" : "Bezorgen";
                    // Only reachable if _type holds a value other than Person or Address.
                    default: throw new ArgumentOutOfRangeException();
                }
            }
        }

        public string Icon
        {
            get
            {
                if (_type == ContactInfoType.Person)
                    return "ic_perm_identity_black_24dp";
                return "baseline_home_black_24";
            }
        }

        string _firstName;
        public string FirstName
        {
            get => _firstName;
            set
            {
                // Writes to the singleton only when the value changes while editing, then rebuilds
                // the combined Name from the singleton's FullName.
                if (_firstName != value && IsInEditMode)
                {
                    PersonalInfo.Instance.FirstName = value;
                    Name = PersonalInfo.Instance.FullName;
                }
                _firstName = value;
            }
        }

        /// <summary>
        /// Each Error property returns a message to show, or null when the field needs no message.
        /// </summary>
        public string FirstNameError => _firstName.IsNullOrWhiteSpace() ? "Voer uw voornaam in" : null;

        string _middleName;
        public string MiddleName
        {
            get => _middleName;
            set
            {
                if (_middleName != value && IsInEditMode)
                {
                    PersonalInfo.Instance.MiddleName = value;
                    Name = PersonalInfo.Instance.FullName;
                }
                _middleName = value;
            }
        }
        public string MiddleNameError => null;

        string _lastName;
        public string LastName {
            get => _lastName;
            set
            {
                if (_lastName != value && IsInEditMode)
                {
                    PersonalInfo.Instance.LastName = value;
                    Name = PersonalInfo.Instance.FullName;
                }
                _lastName = value;
            }
        }

        public string LastNameError => _lastName.IsNullOrWhiteSpace() ? "Voer uw achternaam in" : null;

        string _email;
        public string Email {
            get => _email;
            set
            {
                // The email is mirrored unchecked; its format is judged only through EmailError
                // and HasValidInput.
                if (_email != value && IsInEditMode)
                {
                    PersonalInfo.Instance.Email = value;
                }
                _email = value;
            }
        }

        public string EmailError => IsValidEmail(_email) ? null : "Voer een gelding e-mailadres in";

        string _birthDate;
        public string Birthdate {
            get => _birthDate;
            set
            {
                // Only text that parses exactly as dd-MM-yyyy reaches the singleton. For example,
                // "31-02-2000" fails to parse and leaves PersonalInfo unchanged, yet is still kept
                // in _birthDate below.
                if (_birthDate != value && IsInEditMode && DateTime.TryParseExact(value, "dd-MM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime birthDate))
                {
                    // The parsed date is rebuilt at midnight marked as UTC.
                    PersonalInfo.Instance.BirthDate = new DateTime(birthDate.Year, birthDate.Month, birthDate.Day, 0, 0, 0, DateTimeKind.Utc);
                }
                _birthDate = value;
            }
        }

        /// <summary>
        /// Only a null date is reported; an empty or badly formatted string gets no message here.
        /// </summary>
        public string BirthDateError => _birthDate == null ? "Voer uw geboortedatum in" : null;

        string _patientNumber;
        public string PatientNumber {
            get => _patientNumber;
            set
            {
                // PatientNumber and SendCopy are never mirrored to PersonalInfo; they live only on
                // this card and the order.
                _patientNumber = value;
            }
        }

        public string PatientNumberError => null;

        string _streetName;
        public string StreetName {
            get => _streetName;
            set
            {
                if (_streetName != value && IsInEditMode)
                {
                    PersonalInfo.Instance.Street = value;
                }
                _streetName = value;
            }
        }

        public string StreetNameError => _streetName.IsNullOrWhiteSpace() ? "Voer uw straatnaam in" : null;

        int? _houseNumber;
        public int? HouseNumber {
            get => _houseNumber;
            set
            {
                // Comparison on int? treats null and a number as different, so clearing the number
                // also mirrors null.
                if (_houseNumber != value && IsInEditMode)
                {
                    PersonalInfo.Instance.HouseNumber = value;
                }
                _houseNumber = value;
            }
        }

        public string HouseNumberError => _houseNumber.HasValue ? null : "Voer uw huisnummer in";

        string _hnAddition;
        public string HouseNumberAddition {
            get => _hnAddition;
            set
            {
                if (_hnAddition != value && IsInEditMode)
                {
                    PersonalInfo.Instance.HouseNumberAddition = value;
                }
                _hnAddition = value;
            }
        }

        public string HouseNumberAdditionError => null;

        string _zipCode;
        public string ZipCode {
            get => _zipCode;
            set
            {
                if (_zipCode != value && IsInEditMode)
                {
                    PersonalInfo.Instance.Zipcode = value;
                }
                _zipCode = value;
            }
        }

        public string ZipCodeError => _zipCode.IsNullOrWhiteSpace() ? "Voer uw postcode in" : null;

        string _cityName;
        public string CityName {
            get => _cityName;
            set
            {
                if (_cityName != value && IsInEditMode)
                {
                    PersonalInfo.Instance.City = value;
                }
                _cityName = value;
            }
        }

        public string CityNameError => _cityName.IsNullOrWhiteSpace() ? "Voer uw woonplaats in" : null;

        bool _sendCopy;
        public bool SendCopy {
            get => _sendCopy;
            set
            {
                _sendCopy = value;
            }
        }

        Gender _gender;
        public string Gender {
            // Maps the enum to the strings "Male" and "Female", or to null for Unknown.
            get => (_gender == Models.Gender.Unknown) ? null : _gender == Models.Gender.Male ? "Male" : "Female";
            set
            {
                Gender gender = Models.Gender.Unknown;
                // The match is case-sensitive: "male", null or any other text becomes Unknown,
                // which the getter then returns as null.
                switch (value)
                {
                    case "Male": gender = Models.Gender.Male; break;
                    case "Female": gender = Models.Gender.Female; break;
                    default: gender = Models.Gender.Unknown; break;
                }
                if (_gender != gender && IsInEditMode)
                {
                    PersonalInfo.Instance.Gender = gender;
                }
                _gender = gender;
            }
        }

        string _bsn;
        public string BSN {
            get => _bsn;
            set
            {
                // Not mirrored to PersonalInfo; only FillOrder passes it on.
                _bsn = value;
            }
        }

        /// <summary>
        /// Email orders never show a BSN message, whatever the value.
        /// </summary>
        public string BSNError => (IsValidBSN(_bsn) || _orderType == ViewModelOrderType.Email) ? null : "Voer uw BSN in";

        /// <summary>
        /// Builds a short address block from whichever parts are filled in. For example, street
        /// "Dorpsstraat", number 12, addition "A", zip "1234AB" and city "Utrecht" become
        /// "Dorpsstraat 12 A", then "1234AB", then "Utrecht" on separate lines.
        /// </summary>
        public string AddressInfo {
            get {
                string info = "";
                if (!StreetName.IsNullOrWhiteSpace())
                    info += StreetName;
                // With no street name the text starts with a space before the number.
                if (HouseNumber != null)
                    info += $" {HouseNumber}";
                if (!HouseNumberAddition.IsNullOrWhiteSpace())
                    info += " " + HouseNumberAddition;
                if (!ZipCode.IsNullOrWhiteSpace())
                {
                    info = AddLinebreakIfNotEmpty(info);
                    info += ZipCode;
                }
                if (!CityName.IsNullOrWhiteSpace())
                {
                    info = AddLinebreakIfNotEmpty(info);
                    info += CityName;
                }
                return info;
            }
        }

        /// <summary>
        /// Joins gender, birth date, email, customer number and BSN in that order, one per line,
        /// skipping empty ones.
        /// </summary>
        public string OtherInfo {
            get {
                string info = "";
                if(!Gender.IsNullOrWhiteSpace())
                {
                    info = AddLinebreakIfNotEmpty(info);
                    // Gender only ever returns "Male", "Female" or null, so anything other than
                    // "Male" here means female.
                    string gender = Gender == "Male" ? AppResources.PatientMale : AppResources.PatientFemale;
                    info += gender;
                }
                if(!Birthdate.IsNullOrWhiteSpace())
                {
                    info = AddLinebreakIfNotEmpty(info);
                    info += Birthdate;
                }
                if (!Email.IsNullOrWhiteSpace())
                {
                    info = AddLinebreakIfNotEmpty(info);
                    info += Email;
                    // The copy note appears only on Email orders, the only type where
                    // EditableEmailCopy can be true.
                    if (_orderType == ViewModelOrderType.Email && SendCopy)
                        info += " (ontvang kopie)";
                }
                if (!PatientNumber.IsNullOrWhiteSpace())
                {
                    info = AddLinebreakIfNotEmpty(info);
                    info += "Klantnr: " + PatientNumber;
                }
                if(!BSN.IsNullOrWhiteSpace())
                {
                    info = AddLinebreakIfNotEmpty(info);
                    info += "BSN: " + BSN;
                }
                return info;
            }
        }

        /// <summary>
        /// Writes this card's section back into the order, mirroring the constructor's field
        /// mapping; the person branch also writes BSN and the combined Name.
        /// </summary>
        public void FillOrder(SelmeTia.Models.Helpers.Order order)
        {
            if (_type == ContactInfoType.Person)
            {
                order.Patient.Name = Name;
                order.Patient.FirstName = FirstName;
                order.Patient.MiddleName = MiddleName;
                order.Patient.LastName = LastName;
                order.Patient.Email = Email;
                order.Patient.DateOfBirth = Birthdate;
                order.Patient.PatientNumber = PatientNumber;
                order.Patient.SendCopy = SendCopy;
                order.Patient._genderString = Gender;
                order.Patient.BSN = BSN;
            }

            if (_type == ContactInfoType.Address)
            {
                order.Patient.StreetName = StreetName;
                order.Patient.HouseNumber = HouseNumber;
                order.Patient.HouseNumberAddition = HouseNumberAddition;
                order.Patient.ZipCode = ZipCode;
                order.Patient.CityName = CityName;
                order.DeliveryMethod = DeliveryMethod;
            }
        }

        /// <summary>
        /// Switches the setters between plain storage and writing through to PersonalInfo.Instance.
        /// It also drives every Editable flag and Title.
        /// </summary>
        public bool IsInEditMode;
        /// <summary>
        /// Combined display name, refreshed from PersonalInfo.FullName whenever a name part changes
        /// in edit mode.
        /// </summary>
        public string Name;
        public OrderDeliveryMethod DeliveryMethod;
    }
}
