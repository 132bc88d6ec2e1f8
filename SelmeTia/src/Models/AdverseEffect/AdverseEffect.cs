/*
 * Models an adverse-effect report that Json.NET serializes as a patient, one effect and a list of
 * medicines, with the JSON keys fixed by JsonProperty attributes. Each date is held twice: a
 * DateTime field marked JsonIgnore for use in code, and a yyyyMMdd string, which is the value that
 * gets written; the Set*Date methods keep the two in step. Outcome, action and route enums are
 * converted to and from localized AppResources labels, so string round trips depend on the
 * resource culture in use. Medicines enter the report from user products through
 * NewOrFindByMedicine, and each medicine builds its dosage text just before serialization.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using Action = SelmeTia.Models.AdverseEffect.Action;
using UserProduct = SelmeTia.Models.UserDB.UserProduct;

namespace SelmeTia.Models.AdverseEffect
{
    public class AdverseEffect
    {
        [JsonProperty(PropertyName = "patient")]
        public Patient Patient { get; set; }

        [JsonProperty(PropertyName = "effect")]
        public Effect Effect { get; set; }

        [JsonProperty(PropertyName = "medicines")]
        public List<Medicine> Medicines { get; set; }

        /// <summary>
        /// Children start non-null so callers can set fields such as Effect.Summary, or add to
        /// Medicines, straight away without null checks.
        /// </summary>
        public AdverseEffect()
        {
            Patient = new Patient();
            Effect = new Effect();
            Medicines = new List<Medicine>();
        }

        /// <summary>
        /// Linear scan that compares each entry's MedicineID with the product's Id using ==; it
        /// returns the first match, or null when none match or the list is empty.
        /// </summary>
        public Medicine FindByMedicine(SelmeTia.Models.UserDB.UserProduct medicine)
        {
            foreach (var medicine2 in Medicines)
            {
                if (medicine2.MedicineID == medicine.Id)
                {
                    return medicine2;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the existing entry for a product when there is one, so anything already set on
        /// it, such as action, route or indication, is kept. Only an unmatched product creates a
        /// new entry, and that also queries the database through FromMedicine.
        /// </summary>
        public Medicine NewOrFindByMedicine(SelmeTia.Models.UserDB.UserProduct medicine)
        {
            var found = FindByMedicine(medicine);

            if (found == null)
            {
                found = Medicine.FromMedicine(medicine);
                Medicines.Add(found);
            }

            return found;
        }
    }

    /// <summary>
    /// Describes the reaction itself; Treated and Treatment are public fields, and Json.NET writes
    /// them like the properties because they carry JsonProperty.
    /// </summary>
    public class Effect
    {
        [JsonProperty(PropertyName = "summary")]
        public string Summary { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "startdate")]
        public string StartDate { get; set; }
        [JsonProperty(PropertyName = "enddate")]
        public string EndDate { get; set; }

        [JsonProperty(PropertyName = "treated")]
        public bool Treated;
        [JsonProperty(PropertyName = "treatment")]
        public string Treatment;

        [JsonProperty(PropertyName = "outcome")]
        public Outcome Outcome { get; set; }

        /// <summary>
        /// These DateTime mirrors are never read from or written to JSON; after deserialization
        /// only StartDate and EndDate hold the values from the document.
        /// </summary>
        [JsonIgnore]
        public DateTime StartDateTime;

        [JsonIgnore]
        public DateTime EndDateTime;

        public Effect()
        {
            // The end date defaults to today, while the start date stays unset until SetStartDate
            // is called: StartDate is null and StartDateTime is the default DateTime.
            SetEndDate(DateTime.Today);
        }

        public void SetStartDate(DateTime date)
        {
            StartDateTime = date;
            // The custom format yyyyMMdd yields eight digits, four for the year and two each for
            // month and day, with no separators.
            StartDate = date.ToString("yyyyMMdd");
        }

        public void SetEndDate(DateTime date)
        {
            EndDateTime = date;
            EndDate = date.ToString("yyyyMMdd");
        }

        /// <summary>
        /// Maps a displayed label back to the enum by an exact, case-sensitive comparison against
        /// each localized label in turn. Any text that matches none, including the EffectUnknown
        /// label, leaves Outcome as Unknown.
        /// </summary>
        public void SetOutcome(string String)
        {
            var outcome = Outcome.Unknown;

            if (String.Equals(AppResources.EffectRecovered))
            {
                outcome = Outcome.Recovered;
            }
            else
            if (String.Equals(AppResources.EffectRecovering))
            {
                outcome = Outcome.Recovering;
            }
            else
            if (String.Equals(AppResources.EffectRecoveredWithEffects))
            {
                outcome = Outcome.RecoveredWithEffects;
            }
            else
            if (String.Equals(AppResources.EffectNotRecovered))
            {
                outcome = Outcome.NotRecovered;
            }

            Outcome = outcome;
        }

        /// <summary>
        /// Inverse of SetOutcome: every value other than the four named ones, Unknown included,
        /// yields EffectUnknown, which SetOutcome in turn maps back to Unknown.
        /// </summary>
        public static string GetOutcomeString(Outcome outcome)
        {
            if (outcome == Outcome.Recovered)
            {
                return AppResources.EffectRecovered;
            }
            else if (outcome == Outcome.Recovering)
            {
                return AppResources.EffectRecovering;
            }
            else if (outcome == Outcome.RecoveredWithEffects)
            {
                return AppResources.EffectRecoveredWithEffects;
            }
            else if (outcome == Outcome.NotRecovered)
            {
                return AppResources.EffectNotRecovered;
            }
            else
            {
                return AppResources.EffectUnknown;
            }
        }
    }

    /// <summary>
    /// One medicine in the report; the JsonIgnore members hold working data that reaches the JSON
    /// only through DosageText, or not at all.
    /// </summary>
    public class Medicine
    {
        [JsonProperty(PropertyName = "characterization")]
        public Characterization Characterization { get; set; }
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "substance")]
        public string Substance { get; set; }
        [JsonProperty(PropertyName = "atc")]
        public string ATC { get; set; }
        [JsonProperty(PropertyName = "rvg")]
        public string RVG { get; set; }

        /// <summary>
        /// OnSerializingMethod overwrites this on every serialization, so a value assigned directly
        /// never reaches the output.
        /// </summary>
        [JsonProperty(PropertyName = "dosagetext")]
        public string DosageText { get; set; }

        [JsonIgnore]
        public float DosagePerWeek { get; set; }

        [JsonIgnore]
        public string Form { get; set; }

        [JsonProperty(PropertyName = "action")]
        public Action Action { get; set; }
        [JsonProperty(PropertyName = "route")]
        public Route Route { get; set; }

        /// <summary>
        /// Holds the source product's Id so FindByMedicine can match entries to products; it is not
        /// serialized.
        /// </summary>
        [JsonIgnore]
        public string MedicineID { get; set; }

        [JsonProperty(PropertyName = "startdate")]
        public string StartDate { get; set; }
        [JsonProperty(PropertyName = "indication")]
        public string Indication { get; set; }

        [JsonIgnore]
        public DateTime StartDateTime;

        /// <summary>
        /// These defaults stand until values are picked: Interacting, no change in dose, and an
        /// unknown route.
        /// </summary>
        public Medicine()
        {
            Characterization = Characterization.Interacting;
            Action = Action.NoChange;
            Route = Route.Unknown;
        }

        public void SetStartDate(DateTime date)
        {
            StartDateTime = date;
            StartDate = date.ToString("yyyyMMdd");
        }

        /// <summary>
        /// Each enum value has its own localized label. Anything outside the enum falls through to
        /// the MedicineUnknown label, which is also used for Action.Unknown and, by RouteToString,
        /// for Route.Unknown.
        /// </summary>
        public static string ActionToString(Action action)
        {
            switch (action)
            {
                case Action.Stopped:
                    return AppResources.MedicineStopped;
                case Action.DoseReduced:
                    return AppResources.MedicineDoseDecreased;
                case Action.DoseIncreased:
                    return AppResources.MedicineDoseIncreased;
                case Action.NoChange:
                    return AppResources.MedicineUnchanged;
                case Action.Unknown:
                    return AppResources.MedicineUnknown;
                case Action.NotApplicable:
                    return AppResources.MedicineNotApplicable;
                default:
                    return AppResources.MedicineUnknown;
            }
        }

        /// <summary>
        /// Matches exactly and case-sensitively against the labels that ActionToString produces;
        /// unmatched text returns Unknown. A null argument throws NullReferenceException because
        /// Equals is called on it.
        /// </summary>
        public static Action StringToAction(string action)
        {
            if (action.Equals(AppResources.MedicineStopped))
            {
                return Action.Stopped;
            }
            else if (action.Equals(AppResources.MedicineDoseDecreased))
            {
                return Action.DoseReduced;
            }
            else if (action.Equals(AppResources.MedicineDoseIncreased))
            {
                return Action.DoseIncreased;
            }
            else if (action.Equals(AppResources.MedicineUnchanged))
            {
                return Action.NoChange;
            }
            else if (action.Equals(AppResources.MedicineUnknown))
            {
                return Action.Unknown;
            }
            else if (action.Equals(AppResources.MedicineNotApplicable))
            {
                return Action.NotApplicable;
            }
            return Action.Unknown;
        }

        /// <summary>
        /// Some labels are named differently from their enum values: Ophthalmic uses MedicineEye,
        /// Respiratory uses MedicinePerInhalation and Other uses MedicineOtherRouteOfIngestion.
        /// </summary>
        public static string RouteToString(Route route)
        {
            switch (route)
            {
                case Route.IntraArticular:
                    return AppResources.MedicineIntraArticular;
                case Route.Cutaneous:
                    return AppResources.MedicineCutaneous;
                case Route.Intramuscular:
                    return AppResources.MedicineIntramuscular;
                case Route.Intravenous:
                    return AppResources.MedicineIntravenous;
                case Route.Nasal:
                    return AppResources.MedicineNasal;
                case Route.Ophthalmic:
                    return AppResources.MedicineEye;
                case Route.Oral:
                    return AppResources.MedicineOral;
                case Route.Rectal:
                    return AppResources.MedicineRectal;
                case Route.Respiratory:
                    return AppResources.MedicinePerInhalation;
                case Route.Subcutaneous:
                    return AppResources.MedicineSubcutaneous;
                case Route.Sublingual:
                    return AppResources.MedicineSublingual;
                case Route.Transdermal:
                    return AppResources.MedicineTransdermal;
                case Route.Vaginal:
                    return AppResources.MedicineVaginal;
                case Route.Epidural:
                    return AppResources.MedicineEpidural;
                case Route.Other:
                    return AppResources.MedicineOtherRouteOfIngestion;
                case Route.Unknown:
                    return AppResources.MedicineUnknown;
                default:
                    return AppResources.MedicineUnknown;
            }
        }

        /// <summary>
        /// Reverse of RouteToString, checked in order so the first equal label wins. Unmatched text
        /// returns Unknown, and a null argument throws NullReferenceException.
        /// </summary>
        public static Route StringToRoute(string route)
        {
            if (route.Equals(AppResources.MedicineIntraArticular))
            {
                return Route.IntraArticular;
            }
            else if (route.Equals(AppResources.MedicineCutaneous))
            {
                return Route.Cutaneous;
            }
            else if (route.Equals(AppResources.MedicineIntramuscular))
            {
                return Route.Intramuscular;
            }
            else if (route.Equals(AppResources.MedicineIntravenous))
            {
                return Route.Intravenous;
            }
            else if (route.Equals(AppResources.MedicineNasal))
            {
                return Route.Nasal;
            }
            else if (route.Equals(AppResources.MedicineEye))
            {
                return Route.Ophthalmic;
            }
            else if (route.Equals(AppResources.MedicineOral))
            {
                return Route.Oral;
            }
            else if (route.Equals(AppResources.MedicineRectal))
            {
                return Route.Rectal;
            }
            else if (route.Equals(AppResources.MedicinePerInhalation))
            {
                return Route.Respiratory;
            }
            else if (route.Equals(AppResources.MedicineSubcutaneous))
            {
                return Route.Subcutaneous;
            }
            else if (route.Equals(AppResources.MedicineSublingual))
            {
                return Route.Sublingual;
            }
            else if (route.Equals(AppResources.MedicineTransdermal))
            {
                return Route.Transdermal;
            }
            else if (route.Equals(AppResources.MedicineVaginal))
            {
                return Route.Vaginal;
            }
            else if (route.Equals(AppResources.MedicineEpidural))
            {
                return Route.Epidural;
            }
            else if (route.Equals(AppResources.MedicineOtherRouteOfIngestion))
            {
                return Route.Other;
            }
            else if (route.Equals(AppResources.MedicineUnknown))
            {
                return Route.Unknown;
            }
            return Route.Unknown;
        }

        /// <summary>
        /// Copies the name, the RVG as text and the product Id, then sums Amount over every
        /// IntakeMedicine row whose UserMedicineId equals the product Id; IFNULL turns the case
        /// with no rows into 0. For example, rows with amounts 1, 1 and 0.5 give 2.5, and that
        /// total is passed to Unit to obtain Form.
        /// </summary>
        public static Medicine FromMedicine(SelmeTia.Models.UserDB.UserProduct product)
        {
            var medicine = new Medicine();
            medicine.Name = product.Name;
            medicine.RVG = product.Rvg.ToString();
            medicine.MedicineID = product.Id;
            medicine.DosagePerWeek = SelmeTia.Models.UserDB.ProductAmount.ExecuteScalar<float>("SELECT IFNULL(SUM(Amount), 0) FROM IntakeMedicine WHERE UserMedicineId = ?", product.Id);
            medicine.Form = product.Product.Medicine.Unit(medicine.DosagePerWeek);

            return medicine;
        }


        /// <summary>
        /// Json.NET calls this before writing the object, so DosageText always reflects the current
        /// DosagePerWeek and Form; for example, 2.5 with a Form of tablets becomes "2.5 tablets per
        /// week". The number is formatted with the current culture, so a culture that uses a
        /// decimal comma writes 2,5, while the words "per week" are fixed English.
        /// </summary>
        [System.Runtime.Serialization.OnSerializing]
        internal void OnSerializingMethod(System.Runtime.Serialization.StreamingContext context)
        {
            DosageText = string.Format("{0} {1} per week", DosagePerWeek, Form);
        }
    }
}
