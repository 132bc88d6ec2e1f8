/*
 * Wraps a timeline entry's stored row with its seizure child records, analytics events on first
 * save and on delete, display labels and colors, and typed views over JSON text columns. Title,
 * Description, Practitioner, Medication, MedicationIDs, Illness and Allergies read and write keys
 * in one JSON object kept in typeData, while Tags and MediaIDs each keep a JSON array in their own
 * column. The JSON-backed getters parse the stored text anew and their setters rewrite it, so a
 * returned list must be assigned back for changes to persist. LoadChild links each loaded seizure
 * back to this entry so the seizure's Save can copy its Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using System.Threading.Tasks;
using SQLiteNetExtensions.Attributes;
using SelmeTia.Models.Intakes;

namespace SelmeTia.Models.UserDB
{
    public class TimeLineEntry : TimeLineEntryTable
    {
        /// <summary>
        /// Only NEF_Attacks is handled. It queries the seizure rows whose TimeLineEntryId equals
        /// this entry's Id and points each one's TimeLineEntry back at this instance, which
        /// TimeLineEntryNEF_Attack.Save later uses to copy the Id. Other child kinds leave the
        /// entry unchanged.
        /// </summary>
        protected override void LoadChild(Child child, bool selfIsSaved)
        {
            switch (child)
            {
                case Child.NEF_Attacks:
                    NEF_Attacks = TimeLineEntryNEF_Attack.Where(a => a.TimeLineEntryId == Id);
                    foreach (TimeLineEntryNEF_Attack nef_attack in NEF_Attacks)
                    {
                        nef_attack.TimeLineEntry = this;
                    }
                    break;
            }
        }

        /// <summary>
        /// Filled by LoadChild rather than read straight from a column; Delete and TypeName call
        /// LoadChildren before reading it.
        /// </summary>
        [OneToMany]
        public List<TimeLineEntryNEF_Attack> NEF_Attacks { get; set; }

        public TimeLineEntry()
        {

        }

        /// <summary>
        /// Id is captured before the base save, so the check sees whether the entry had an Id when
        /// saving began. Only then is the diary_entry_added event logged with the entry's Type and
        /// SelmeTiaEvent.AddedAnDiaryEntry raised. Save below applies the same rule on the
        /// synchronous path, so the two must be kept alike.
        /// </summary>
        public override async Task<string> SaveAsync()
        {
            String startId = Id;
            string ret = await base.SaveAsync();

            if (startId == null)
            {
                AnalyticsLoggerDelegate.LogEvent?.Invoke("diary_entry_added", null, new Dictionary<string, string> { ["type"] = this.Type.ToString() });
                SelmeTiaEvent.AddedAnDiaryEntry();
            }

            return ret;
        }

        /// <summary>
        /// Synchronous counterpart of SaveAsync with the same first-save check; it returns whatever
        /// the base save returns.
        /// </summary>
        public override string Save()
        {
            String startId = Id;
            string ret = base.Save();

            if (startId == null)
            {
                AnalyticsLoggerDelegate.LogEvent?.Invoke("diary_entry_added", null, new Dictionary<string, string> { ["type"] = this.Type.ToString() });
                SelmeTiaEvent.AddedAnDiaryEntry();
            }

            return ret;
        }

        /// <summary>
        /// An entry without an Id logs no removal event. The seizure children are reloaded and
        /// deleted one by one before the entry itself, so no seizure row is left pointing at a
        /// removed entry.
        /// </summary>
        public override void Delete()
        {
            if (Id != null)
                AnalyticsLoggerDelegate.LogEvent?.Invoke("diary_entry_removed", null, null);
            LoadChildren();
            foreach (TimeLineEntryNEF_Attack nef_attack in NEF_Attacks)
            {
                nef_attack.Delete();
            }
            base.Delete();
        }
        

        /// <summary>
        /// Localized label for the entry type, with Legacy entries labeled by their LegacyType. For
        /// a saved NEF_Attack entry each read reloads the seizure children from storage.
        /// </summary>
        [Ignore]
        public string TypeName
        {
            get
            {
                switch (Type)
                {
                    case TimeLineEntryType.Appointment:
                        return SharedResources.AppResources.TimeLineEntryAppointment;
                    case TimeLineEntryType.Happening:
                        return SharedResources.AppResources.TimeLineEntryEvent;
                    case TimeLineEntryType.AdverseEffect:
                        return SharedResources.AppResources.TimeLineEntrySideEffect;
                    case TimeLineEntryType.Note:
                        return SharedResources.AppResources.TimeLineEntryNote;
                    case TimeLineEntryType.NEF_Attack:
                        if (Id != null)
                        {
                            LoadChildren();
                        }
                        // A null list or exactly one seizure gives the singular label; any other
                        // count, zero included, gives the plural, e.g. two loaded seizures give
                        // TimeLineEntrySeizures.
                        if (NEF_Attacks == null || NEF_Attacks.Count == 1)
                        {
                            return SharedResources.AppResources.TimeLineEntrySeizure;
                        }
                        else
                        {
                            return SharedResources.AppResources.TimeLineEntrySeizures;
                        }

                    case TimeLineEntryType.Legacy:
                        switch (LegacyType)
                        {
                            case LegacyTimeLineEntryType.General:
                                return SharedResources.AppResources.TimeLineEntryGeneral;
                            case LegacyTimeLineEntryType.Effect:
                                return SharedResources.AppResources.TimeLineEntrySideEffect;
                            case LegacyTimeLineEntryType.Experience:
                                return SharedResources.AppResources.TimeLineEntryPersonalExperience;
                            case LegacyTimeLineEntryType.VisitDoctor:
                                return SharedResources.AppResources.TimeLineEntryConsultPracitioner;
                            case LegacyTimeLineEntryType.VisitSpecialist:
                                return SharedResources.AppResources.TimeLineEntryConsultSpecialist;
                            case LegacyTimeLineEntryType.VisitDentist:
                                return SharedResources.AppResources.TimeLineEntryConsultDentist;
                            case LegacyTimeLineEntryType.VisitDietist:
                                return SharedResources.AppResources.TimeLineEntryConsultDietician;
                            case LegacyTimeLineEntryType.VisitPhysio:
                                return SharedResources.AppResources.TimeLineEntryConsultPhysiotherapist;
                            case LegacyTimeLineEntryType.VisitOther:
                                return SharedResources.AppResources.TimeLineEntryOtherConsultMedicalProfessional;
                            case LegacyTimeLineEntryType.Hospitalization:
                                return SharedResources.AppResources.TimeLineEntryHospitalisation;
                            // An unlisted legacy subtype gives an empty string, while an unlisted
                            // main type below gives three dashes.
                            default:
                                return "";
                        }
                    default:
                        return "---";
                }
            }
        }

        /// <summary>
        /// Six hex digits with no leading hash. Several types share a value, e.g. Appointment and
        /// all six legacy visit kinds, Note and legacy General, Happening and legacy Experience;
        /// unlisted types get ffffff.
        /// </summary>
        [Ignore]
        public string TypeColor
        {
            get
            {
                switch (Type)
                {
                    case TimeLineEntryType.Appointment:
                        return "C3CB71";
                    case TimeLineEntryType.Happening:
                        return "FFB347";
                    case TimeLineEntryType.AdverseEffect:
                        return "aa3434";
                    case TimeLineEntryType.Note:
                        return "779ECB";
                    case TimeLineEntryType.NEF_Attack:
                        return "AC1E46";

                    case TimeLineEntryType.Legacy:
                        switch (LegacyType)
                        {
                            case LegacyTimeLineEntryType.General:
                                return "779ECB";
                            case LegacyTimeLineEntryType.Effect:
                                return "966FD6";
                            case LegacyTimeLineEntryType.Experience:
                                return "FFB347";
                            case LegacyTimeLineEntryType.VisitDoctor:
                            case LegacyTimeLineEntryType.VisitSpecialist:
                            case LegacyTimeLineEntryType.VisitDentist:
                            case LegacyTimeLineEntryType.VisitDietist:
                            case LegacyTimeLineEntryType.VisitPhysio:
                            case LegacyTimeLineEntryType.VisitOther:
                                return "C3CB71";
                            case LegacyTimeLineEntryType.Hospitalization:
                                return "AE5A41";
                            default:
                                return "ffffff";
                        }
                    default:
                        return "ffffff";
                }
            }
        }

        /// <summary>
        /// Kept as a JSON array in _tags. A null column reads as a new empty list, but assigning
        /// null stores the JSON text null, which reads back as null. Each read yields a new list,
        /// so adding to it changes nothing until it is assigned back.
        /// </summary>
        [Ignore]
        public List<string> Tags
        {
            get
            {
                if (_tags != null)
                {
                    return JsonConvert.DeserializeObject<List<string>>(_tags);
                }
                else
                {
                    return new List<string>();
                }
            }
            set
            {
                _tags = JsonConvert.SerializeObject(value);
            }
        }

        /// <summary>
        /// The whole typeData object as a dictionary, or null when typeData is null. Every read
        /// parses the text again and every write replaces it, so the setters below read the map,
        /// change one key and write the whole map back, which keeps the other keys.
        /// </summary>
        [Ignore]
        private Dictionary<string, object> typeDataJson
        {
            get
            {
                if (typeData != null)
                {
                    return JsonConvert.DeserializeObject<Dictionary<string, object>>(typeData);
                }
                else
                {
                    return null;
                }
            }
            set
            {
                typeData = JsonConvert.SerializeObject(value);
            }
        }

        /// <summary>
        /// Keys inside the typeData object; changing one would stop stored entries from being read
        /// under the old key.
        /// </summary>
        private static String TITLE_FIELD = "title";
        private static String DESCRIPTION_FIELD = "description";
        private static String PRACTITIONER_FIELD = "practitioner";
        private static String MEDICATION_FIELD = "medication";
        private static String ILLNESS_FIELD = "illness";
        private static String ALLERGIES_FIELD = "allergies";

        /// <summary>
        /// Non-null variant for setters: a missing typeData gives a fresh empty map, so the first
        /// key set creates the object.
        /// </summary>
        private Dictionary<string, object> typeDataJsonReal()
        {
            Dictionary<string, object> ret = typeDataJson;
            if (ret == null)
            {
                ret = new Dictionary<string, object>();
            }
            return ret;
        }

        /// <summary>
        /// A missing typeData, a missing key or a non-string value all read as null; assigning null
        /// keeps the key with a null value. Description and Practitioner follow the same pattern
        /// under their own keys.
        /// </summary>
        [Ignore]
        public string Title
        {
            get
            {
                if (typeDataJson != null)
                {
                    if (!typeDataJson.ContainsKey(TITLE_FIELD))
                        return null;
                    return typeDataJson[TITLE_FIELD] as string;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                Dictionary<string, object> obj = typeDataJsonReal();
                obj[TITLE_FIELD] = value;
                typeDataJson = obj;
            }
        }

        [Ignore]
        public string Description
        {
            get
            {
                if (typeDataJson != null)
                {
                    if (!typeDataJson.ContainsKey(DESCRIPTION_FIELD))
                        return null;
                    return typeDataJson[DESCRIPTION_FIELD] as string;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                Dictionary<string, object> obj = typeDataJsonReal();
                obj[DESCRIPTION_FIELD] = value;
                typeDataJson = obj;
            }
        }


        [Ignore]
        public string Practitioner
        {
            get
            {
                if (typeDataJson != null)
                {
                    if (!typeDataJson.ContainsKey(PRACTITIONER_FIELD))
                        return null;
                    return typeDataJson[PRACTITIONER_FIELD] as string;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                Dictionary<string, object> obj = typeDataJsonReal();
                obj[PRACTITIONER_FIELD] = value;
                typeDataJson = obj;
            }
        }

        /// <summary>
        /// The IDs are stored as a JSON string nested inside the typeData object, so reading parses
        /// twice. No typeData or no key reads as an empty list, but a key holding null reads as
        /// null. Each ID is looked up with UserProduct.Get, and IDs that return null or throw
        /// InvalidOperationException are dropped, e.g. stored IDs a and b with b gone yield a
        /// one-item list.
        /// </summary>
        [Ignore]
        public List<UserProduct> Medication
        {
            get
            {
                List<string> ids = typeDataJson == null ? new List<string>() : typeDataJson.ContainsKey(MEDICATION_FIELD) ? ((typeDataJson[MEDICATION_FIELD] as string) == null ? null : JsonConvert.DeserializeObject<List<string>>(typeDataJson[MEDICATION_FIELD] as string)) : new List<string>();
                if (ids == null)
                    return null;
                List<UserProduct> ret = new List<UserProduct>();
                foreach (string id in ids)
                {
                    try
                    {
                        UserProduct m1 = UserProduct.Get(id);
                        if (m1 == null)
                            continue;
                        ret.Add(m1);
                    }
                    catch (InvalidOperationException)
                    {
                    }
                }
                return ret;
            }
            // Null is stored under the key, so the getter then returns null rather than an empty
            // list; otherwise only each product's Id is kept, serialized to a JSON string before
            // it goes into the map.
            set
            {
                Dictionary<string, object> sd = typeDataJsonReal();
                if (value == null)
                {
                    sd[MEDICATION_FIELD] = null;
                }
                else
                {
                    List<string> ids = new List<string>();
                    foreach (UserProduct m in value)
                    {
                        ids.Add(m.Id);
                    }
                    sd[MEDICATION_FIELD] = JsonConvert.SerializeObject(ids);
                }
                typeDataJson = sd;
            }
        }

        /// <summary>
        /// Same nested-string storage as Medication but without lookups, so IDs of products that no
        /// longer exist are still returned; its setter writes the form Medication reads.
        /// </summary>
        [Ignore]
        public List<string> MedicationIDs
        {
            get
            {
                List<string> ids = typeDataJson == null ? new List<string>() : typeDataJson.ContainsKey(MEDICATION_FIELD) ? ((typeDataJson[MEDICATION_FIELD] as string) == null ? null : JsonConvert.DeserializeObject<List<string>>(typeDataJson[MEDICATION_FIELD] as string)) : new List<string>();
                if (ids == null)
                    return null;
                return ids;
            }
            set
            {
                Dictionary<string, object> sd = typeDataJsonReal();
                if (value == null)
                {
                    sd[MEDICATION_FIELD] = null;
                }
                else
                {
                    sd[MEDICATION_FIELD] = JsonConvert.SerializeObject(value);
                }
                typeDataJson = sd;
            }
        }


        /// <summary>
        /// Unlike Medication, the list is stored as a real JSON array inside typeData. Once the
        /// whole object is parsed into Dictionary&lt;string, object&gt;, Json.NET returns that
        /// value as a JArray, so each element is converted with ToString. No typeData, no key, or a
        /// value that is not an array all read as null.
        /// </summary>
        [Ignore]
        public List<string> Illness
        {
            get
            {
                if (typeDataJson != null && typeDataJson.ContainsKey(ILLNESS_FIELD))
                {
                    JArray list = typeDataJson[ILLNESS_FIELD] as JArray;
                    if (list == null)
                        return null;
                    List<string> ret = new List<string>();
                    foreach (var item in list)
                    {
                        ret.Add(item.ToString());
                    }
                    return ret;
                }
                else
                {
                    return null;
                }

            }
            set
            {
                Dictionary<string, object> sd = typeDataJsonReal();
                sd[ILLNESS_FIELD] = value;
                typeDataJson = sd;
            }
        }

        /// <summary>
        /// Stored and read the same way as Illness, under the allergies key.
        /// </summary>
        [Ignore]
        public List<string> Allergies
        {
            get
            {
                if (typeDataJson != null && typeDataJson.ContainsKey(ALLERGIES_FIELD))
                {
                    JArray list = typeDataJson[ALLERGIES_FIELD] as JArray;
                    if (list == null)
                        return null;
                    List<string> ret = new List<string>();
                    foreach (var item in list)
                    {
                        ret.Add(item.ToString());
                    }
                    return ret;
                }
                else
                {
                    return null;
                }

            }
            set
            {
                Dictionary<string, object> sd = typeDataJsonReal();
                sd[ALLERGIES_FIELD] = value;
                typeDataJson = sd;
            }
        }

        /// <summary>
        /// Same rules as Tags, using _serializedMediaIds: a null column reads as an empty list, and
        /// a returned list must be assigned back for changes to persist.
        /// </summary>
        [Ignore]
        public List<String> MediaIDs
        {
            get
            {
                if (_serializedMediaIds != null)
                {
                    return JsonConvert.DeserializeObject<List<String>>(_serializedMediaIds);
                }
                else
                {
                    return new List<String>();
                }
            }
            set
            {
                _serializedMediaIds = JsonConvert.SerializeObject(value);
            }
        }
    }
}
