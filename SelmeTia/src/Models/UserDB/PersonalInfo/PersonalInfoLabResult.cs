/*
 * Stores one kind of lab measurement for the user's personal info and keeps its series of values
 * as a JSON string in one column, synchronised through the generic synced base class. A result
 * type enum selects a fixed unit and a localized display name, while the custom type takes both
 * from CustomName and CustomUnit. The static TypeToName and NameToType convert between types and
 * localized names, and any unrecognised name is treated as custom. LoadChild attaches the shared
 * personal info instance on request.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SelmeTia.Models.UserDB.PersonalInfo
{
	/// <summary>
	/// The type arguments are this class twice and its own Child enum, which is the enum LoadChild
	/// receives.
	/// </summary>
	public class PersonalInfoLabResult : SynchedBase<PersonalInfoLabResult, PersonalInfoLabResult, PersonalInfoLabResult.Child>
	{
		/// <summary>
		/// Names the related objects LoadChild can attach; only the personal info is listed.
		/// </summary>
		public enum Child
		{
			PersonalInfo
		}


        public PersonalInfoLabResult() { }

		/// <summary>
		/// Attaches the single shared personal info instance instead of querying by PersonalInfoId.
		/// </summary>
		protected override void LoadChild(Child child, bool selfIsSaved)
		{
            switch (child)
            {
                case Child.PersonalInfo:
                    PersonalInfo = PersonalInfo.Instance;
                    break;
            }
		}

        /// <summary>
        /// Key of the owning personal info record.
        /// </summary>
        public string PersonalInfoId { get; set; }

        /// <summary>
        /// Decides Unit and Name; Custom defers both to the two custom fields below.
        /// </summary>
        public ResultType ResultType { get; set; }

        public string CustomName { get; set; }

        public string CustomUnit { get; set; }

        /// <summary>
        /// JSON text behind Results. This string is what gets stored and serialized, because
        /// Results itself is excluded from both.
        /// </summary>
        public string _results { get; set; }

		[JsonIgnore]
        public PersonalInfo PersonalInfo { get; set; }

		/// <summary>
		/// Custom returns whatever CustomUnit holds, which may be null. INR, the total cholesterol
		/// to HDL ratio and any unlisted type give an empty string.
		/// </summary>
		public string Unit {
			get
			{
				switch (ResultType)
				{
					case ResultType.Custom:
						return CustomUnit;
					case ResultType.ALAT:
						return "U/I";
					case ResultType.ASAT:
						return "U/I";
					case ResultType.Carbamazepine:
						return "mg/l";
					case ResultType.CholesterolTotal:
						return "mmol/l";
					case ResultType.Clobazam:
						return "mg/l";
					case ResultType.Creatine:
						return "umol/l";
					case ResultType.eGFR:
						return "ml/min";
					case ResultType.Phenytoin:
						return "mg/l";
					case ResultType.Phenobarbital:
						return "mg/l";
					case ResultType.GGT:
						return "U/I";
					case ResultType.Glucose:
						return "mmol/l";
					case ResultType.GlucoseFasting:
						return "mmol/l";
					case ResultType.HbA1c:
						return "mmol/l";
					case ResultType.HDL:
						return "mmol/l";
					case ResultType.Hb:
						return "mmol/l";
					case ResultType.Levetiracetam:
						return "mg/l";
					case ResultType.INR:
						return "";
					case ResultType.Kalium:
						return "mmol/l";
					case ResultType.Lamotrigine:
						return "mg/l";
					case ResultType.LDL:
						return "mmol/l";
					case ResultType.Natrium:
						return "mmol/l";
					case ResultType.MDRD:
						return "ml/min";
					case ResultType.PSATotal:
						return "ug/l";
					case ResultType.T4:
						return "pmol/L";
					case ResultType.TCHDLRatio:
						return "";
					case ResultType.TSH:
						return "mE/l";
					case ResultType.Triglycerides:
						return "mmol/l";
					case ResultType.ValproicAcid:
						return "mg/l";
					case ResultType.VitamineD:
						return "nmol/l";
					default:
						return "";
				}
			}
		}

		/// <summary>
		/// Unlike TypeToName, this shows the user's own CustomName for the custom type.
		/// </summary>
		[Ignore]
		public string Name
		{
			get
			{
				switch (ResultType)
				{
					case ResultType.Custom:
						return CustomName;
					case ResultType.ALAT:
						return AppResources.PersonalInfoLabResultALAT;
					case ResultType.ASAT:
						return AppResources.PersonalInfoLabResultASAT;
					case ResultType.Carbamazepine:
						return AppResources.PersonalInfoLabResultCarbamazepine;
					case ResultType.CholesterolTotal:
						return AppResources.PersonalInfoLabResultCholesterolTotal;
					case ResultType.Clobazam:
						return AppResources.PersonalInfoLabResultClobazam;
					case ResultType.Creatine:
						return AppResources.PersonalInfoLabResultCreatine;
					case ResultType.GGT:
						return AppResources.PersonalInfoLabResultGGT;
					case ResultType.Glucose:
						return AppResources.PersonalInfoLabResultGlucose;
					case ResultType.GlucoseFasting:
						return AppResources.PersonalInfoLabResultGlucoseFasting;
					case ResultType.Phenytoin:
						return AppResources.PersonalInfoLabResultPhenytoin;
					case ResultType.Phenobarbital:
						return AppResources.PersonalInfoLabResultPhenobarbital;
					case ResultType.HbA1c:
						return AppResources.PersonalInfoLabResultHbA1c;
					case ResultType.HDL:
						return AppResources.PersonalInfoLabResultHDL;
					case ResultType.Hb:
						return AppResources.PersonalInfoLabResultHb;
					case ResultType.eGFR:
						return AppResources.PersonalInfoLabResultEGFR;
					case ResultType.INR:
						return AppResources.PersonalInfoLabResultINR;
					case ResultType.Kalium:
						return AppResources.PersonalInfoLabResultKalium;
					case ResultType.Lamotrigine:
						return AppResources.PersonalInfoLabResultLamotrigine;
					case ResultType.Levetiracetam:
						return AppResources.PersonalInfoLabResultLevetiracetam;
					case ResultType.LDL:
						return AppResources.PersonalInfoLabResultLDL;
					case ResultType.MDRD:
						return AppResources.PersonalInfoLabResultMDRD;
					case ResultType.Natrium:
						return AppResources.PersonalInfoLabResultNatrium;
					case ResultType.T4:
						return AppResources.PersonalInfoLabResultT4;
					case ResultType.TCHDLRatio:
						return AppResources.PersonalInfoLabResultTCHDLRatio;
					case ResultType.Triglycerides:
						return AppResources.PersonalInfoLabResultTriglycerides;
					case ResultType.TSH:
						return AppResources.PersonalInfoLabResultTSH;
					case ResultType.ValproicAcid:
						return AppResources.PersonalInfoLabResultValproicAcid;
					case ResultType.VitamineD:
						return AppResources.PersonalInfoLabResultVitamineD;
					case ResultType.PSATotal:
						return AppResources.PersonalInfoLabResultPSATotal;
					default:
						return "";
				}
			}
		}

			/// <summary>
			/// Gives a type's name without needing an instance, for example when choosing a new
			/// result. The custom type maps to the generic new-value label instead of a custom
			/// name.
			/// </summary>
			public static string TypeToName(ResultType type)
			{
				switch (type)
				{
					case ResultType.Custom:
						return AppResources.PersonalInfoLabResultNewValue;
					case ResultType.ALAT:
						return AppResources.PersonalInfoLabResultALAT;
					case ResultType.ASAT:
						return AppResources.PersonalInfoLabResultASAT;
					case ResultType.Carbamazepine:
						return AppResources.PersonalInfoLabResultCarbamazepine;
					case ResultType.CholesterolTotal:
						return AppResources.PersonalInfoLabResultCholesterolTotal;
					case ResultType.Clobazam:
						return AppResources.PersonalInfoLabResultClobazam;
					case ResultType.Creatine:
						return AppResources.PersonalInfoLabResultCreatine;
					case ResultType.GGT:
						return AppResources.PersonalInfoLabResultGGT;
					case ResultType.Glucose:
						return AppResources.PersonalInfoLabResultGlucose;
					case ResultType.GlucoseFasting:
						return AppResources.PersonalInfoLabResultGlucoseFasting;
					case ResultType.Phenytoin:
						return AppResources.PersonalInfoLabResultPhenytoin;
					case ResultType.Phenobarbital:
						return AppResources.PersonalInfoLabResultPhenobarbital;
					case ResultType.HbA1c:
						return AppResources.PersonalInfoLabResultHbA1c;
					case ResultType.HDL:
						return AppResources.PersonalInfoLabResultHDL;
					case ResultType.Hb:
						return AppResources.PersonalInfoLabResultHb;
					case ResultType.eGFR:
						return AppResources.PersonalInfoLabResultEGFR;
					case ResultType.INR:
						return AppResources.PersonalInfoLabResultINR;
					case ResultType.Kalium:
						return AppResources.PersonalInfoLabResultKalium;
					case ResultType.Lamotrigine:
						return AppResources.PersonalInfoLabResultLamotrigine;
					case ResultType.Levetiracetam:
						return AppResources.PersonalInfoLabResultLevetiracetam;
					case ResultType.LDL:
						return AppResources.PersonalInfoLabResultLDL;
					case ResultType.MDRD:
						return AppResources.PersonalInfoLabResultMDRD;
					case ResultType.Natrium:
						return AppResources.PersonalInfoLabResultNatrium;
					case ResultType.T4:
						return AppResources.PersonalInfoLabResultT4;
					case ResultType.TCHDLRatio:
						return AppResources.PersonalInfoLabResultTCHDLRatio;
					case ResultType.Triglycerides:
						return AppResources.PersonalInfoLabResultTriglycerides;
					case ResultType.TSH:
						return AppResources.PersonalInfoLabResultTSH;
					case ResultType.ValproicAcid:
						return AppResources.PersonalInfoLabResultValproicAcid;
					case ResultType.VitamineD:
						return AppResources.PersonalInfoLabResultVitamineD;
					case ResultType.PSATotal:
						return AppResources.PersonalInfoLabResultPSATotal;
					default:
						return "";
				}
			}

			/// <summary>
			/// Reverses TypeToName by exact, case-sensitive string equality against the current
			/// localized names; type must be non-null.
			/// </summary>
			public static ResultType NameToType(string type)
			{
				// Checks run in order, so if two resources had the same text the earlier type
				// would win.
				if (type.Equals(AppResources.PersonalInfoLabResultALAT))
					return ResultType.ALAT;
				if (type.Equals(AppResources.PersonalInfoLabResultASAT))
					return ResultType.ASAT;
				if (type.Equals(AppResources.PersonalInfoLabResultCarbamazepine))
					return ResultType.Carbamazepine;
				if (type.Equals(AppResources.PersonalInfoLabResultCholesterolTotal))
					return ResultType.CholesterolTotal;
				if (type.Equals(AppResources.PersonalInfoLabResultClobazam))
					return ResultType.Clobazam;
				if (type.Equals(AppResources.PersonalInfoLabResultCreatine))
					return ResultType.Creatine;
				if (type.Equals(AppResources.PersonalInfoLabResultGGT))
					return ResultType.GGT;
				if (type.Equals(AppResources.PersonalInfoLabResultGlucose))
					return ResultType.Glucose;
				if (type.Equals(AppResources.PersonalInfoLabResultGlucoseFasting))
					return ResultType.GlucoseFasting;
				if (type.Equals(AppResources.PersonalInfoLabResultPhenytoin))
					return ResultType.Phenytoin;
				if (type.Equals(AppResources.PersonalInfoLabResultPhenobarbital))
					return ResultType.Phenobarbital;
				if (type.Equals(AppResources.PersonalInfoLabResultHbA1c))
					return ResultType.HbA1c;
				if (type.Equals(AppResources.PersonalInfoLabResultHDL))
					return ResultType.HDL;
				if (type.Equals(AppResources.PersonalInfoLabResultHb))
					return ResultType.Hb;
				if (type.Equals(AppResources.PersonalInfoLabResultEGFR))
					return ResultType.eGFR;
				if (type.Equals(AppResources.PersonalInfoLabResultINR))
					return ResultType.INR;
				if (type.Equals(AppResources.PersonalInfoLabResultKalium))
					return ResultType.Kalium;
				if (type.Equals(AppResources.PersonalInfoLabResultLamotrigine))
					return ResultType.Lamotrigine;
				if (type.Equals(AppResources.PersonalInfoLabResultLevetiracetam))
					return ResultType.Levetiracetam;
				if (type.Equals(AppResources.PersonalInfoLabResultLDL))
					return ResultType.LDL;
				if (type.Equals(AppResources.PersonalInfoLabResultMDRD))
					return ResultType.MDRD;
				if (type.Equals(AppResources.PersonalInfoLabResultNatrium))
					return ResultType.Natrium;
				if (type.Equals(AppResources.PersonalInfoLabResultT4))
					return ResultType.T4;
				if (type.Equals(AppResources.PersonalInfoLabResultTCHDLRatio))
					return ResultType.TCHDLRatio;
				if (type.Equals(AppResources.PersonalInfoLabResultTriglycerides))
					return ResultType.Triglycerides;
				if (type.Equals(AppResources.PersonalInfoLabResultTSH))
					return ResultType.TSH;
				if (type.Equals(AppResources.PersonalInfoLabResultValproicAcid))
					return ResultType.ValproicAcid;
				if (type.Equals(AppResources.PersonalInfoLabResultVitamineD))
					return ResultType.VitamineD;
				if (type.Equals(AppResources.PersonalInfoLabResultPSATotal))
					return ResultType.PSATotal;
				// Any name that matches nothing falls back to custom. For example, the new-value
				// label from TypeToName(Custom) comes back as Custom, so that pair round-trips.
				return ResultType.Custom;
			}

		/// <summary>
		/// Excluded from the database and from JSON; its content reaches both only through
		/// _results.
		/// </summary>
		[Ignore]
		[JsonIgnore]
		public List<LabResult> Results
		{
			get
			{
				// With nothing stored, an empty list is written first, so deserialization never
				// starts from missing JSON.
				if (_results == null)
					Results = new List<LabResult> ();
				// A new list is deserialized on each get, so edits to the returned list must be
				// assigned back to be kept.
				return JsonConvert.DeserializeObject<List<LabResult>>(_results);
			}
			set
			{
				_results = JsonConvert.SerializeObject(value);
			}
		}
	}
}
