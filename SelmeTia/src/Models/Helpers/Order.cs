/*
 * Builds the order payload: the chosen products, the patient data, a comment, the pharmacy GUID
 * and a one-letter delivery code. The constructors fill the patient in different ways: empty, from
 * PersonalInfo.Instance through GetUserData, or from that data plus the history item's patient
 * number. The Pharmacy object and the DeliveryMethod enum stay out of the JSON. Only PharmacyGuid,
 * under "orderAt", and the code from _deliveryMethod, under "location", are serialized.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SelmeTia.Api;
using SelmeTia.Models.UserDB;
using SelmeTia.Models.UserDB.Order;
using SelmeTia.Models.UserDB.PersonalInfo;

namespace SelmeTia
{
    namespace Models.Helpers
    {
        public class Order
        {
            [JsonProperty(PropertyName = "medicines")]
            public List<OrderProduct> SelectedMedicines { get; set; }

            [JsonProperty(PropertyName = "patient")]
            public Patient Patient { get; set; }

            [JsonProperty(PropertyName = "comment")]
            public string Comment { get; set; }

            [JsonProperty(PropertyName = "orderAt")]
            public string PharmacyGuid { get; set; }

            [JsonIgnore]
            public Pharmacy Pharmacy { get; set; }

            /// <summary>
            /// Writes "H" or "N" for Home and NursingHome, and "D" for any other value. Reading
            /// maps "H" and "N" back and anything else, including null, to Pharmacy, so Pharmacy
            /// round-trips through "D".
            /// </summary>
            [JsonProperty(PropertyName = "location")]
            public string _deliveryMethod
            {
                get
                {
                    switch (DeliveryMethod)
                    {
                        case OrderDeliveryMethod.Home:
                            return "H";
                        case OrderDeliveryMethod.NursingHome:
                            return "N";
                        default:
                            return "D";
                    }
                }

                set
                {
                    switch (value)
                    {
                        case "H":
                            DeliveryMethod = OrderDeliveryMethod.Home;
                            break;
                        case "N":
                            DeliveryMethod = OrderDeliveryMethod.NursingHome;
                            break;
                        default:
                            DeliveryMethod = OrderDeliveryMethod.Pharmacy;
                            break;
                    }
                }
            }

            [JsonIgnore]
            public OrderDeliveryMethod DeliveryMethod { get; set; }

            public Order(List<OrderProduct> selectedMedicines, string comment)
            {
                Patient = new Patient();
                SelectedMedicines = selectedMedicines;
                Comment = comment;
            }

            /// <summary>
            /// Wraps each user product in a new OrderProduct and calls Save on it before adding it,
            /// so building the order has that side effect for every product.
            /// </summary>
            public Order(List<UserProduct> selectedMedicines, string comment)
            {
                Patient = GetUserData();
                SelectedMedicines = new List<OrderProduct>();
                foreach (var selectedMed in selectedMedicines)
                {
                    var orderMed = new OrderProduct(selectedMed);
                    orderMed.Save();
                    SelectedMedicines.Add(orderMed);
                }

                Comment = comment;
            }

            public Order(OrderHistoryItem orderHistoryItem)
            {
                Patient = GetUserData();
                Patient.PatientNumber = orderHistoryItem.PatientNumber;
                // The history item's product list is used as it is, not copied. A null comment
                // becomes an empty string.
                SelectedMedicines = orderHistoryItem.Products;

                Comment = orderHistoryItem.Comment ?? "";
            }

            /// <summary>
            /// Leaves SelectedMedicines, Comment and PharmacyGuid null and DeliveryMethod at its
            /// default value.
            /// </summary>
            public Order()
            {
                Patient = new Patient();
            }

            /// <summary>
            /// Copies the personal info singleton into a new Patient. A BirthDate of
            /// DateTime.MinValue is sent as an empty string, and any other date as day-month-year,
            /// e.g. 5 March 1980 as "05-03-1980". SendCopy is always set.
            /// </summary>
            private static Patient GetUserData()
            {
                var personalInfo = PersonalInfo.Instance;
                var patient = new Patient()
                {
                    Name = personalInfo.FullName,
                    FirstName = personalInfo.FirstName,
                    MiddleName = personalInfo.MiddleName,
                    LastName = personalInfo.LastName,
                    Email = personalInfo.Email,
                    DateOfBirth = personalInfo.BirthDate == System.DateTime.MinValue ? "" : personalInfo.BirthDate.ToString("dd-MM-yyyy"),
                    StreetName = personalInfo.Street,
                    HouseNumber = personalInfo.HouseNumber,
                    HouseNumberAddition = personalInfo.HouseNumberAddition,
                    ZipCode = personalInfo.Zipcode,
                    CityName = personalInfo.City,
                    Gender = personalInfo.Gender,
                    SendCopy = true
                };

                return patient;
            }
        }
    }
}
