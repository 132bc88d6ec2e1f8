/*
 * Defines the stored content module row and the ContentModule logic on top of it.
 * ContentModuleTable holds the persisted columns, with fallback defaults for alarm text and volume
 * and JSON strings for the link and medicine-ID lists. ContentModule adds lookups by public name,
 * a platform-chosen description, and static shortcuts that read the 'nef' row. UpdateIsOn turns a
 * change of IsOn into side effects: creating or deleting the seizure-medication own product for
 * the NEF module, mirroring the flag into the driving-ability cache, and then reporting all
 * enabled module names to the API in the background.
 */
using SelmeTia.Api;
using System.Collections.Generic;
using Newtonsoft.Json;
using SelmeTia.Models.Helpers;
using SQLite;
using System.Threading.Tasks;
using System.Linq;
using System;

namespace SelmeTia.Models.UserDB
{
	[JsonObject(Title = TableTitle)]
	public class ContentModuleTable : SynchedBase<ContentModule, ContentModuleTable, ContentModuleTable.Child>, IContentModule
	{
		const string TableTitle = "ContentModule";

		/// <summary>
		/// Sets the inherited TableName to the same title used for the JSON object.
		/// </summary>
		static ContentModuleTable()
		{
			TableName = TableTitle;
		}

		/// <summary>
		/// Empty enum: there are no children to load.
		/// </summary>
		public enum Child { }

		protected override void LoadChild(Child child, bool selfIsSaved)
		{}

		//Properties
		public string Name { get; set; }
		public string Title { get; set; }
		public bool OnByDefault { get; set; }
		public string DescriptionGeneral{ get; set; }
		public string DescriptionAndroid { get; set; }
		public string DescriptionIOS { get; set; }
		public string Acknowledgement { get; set; }
		public string PrivacyStatement { get; set; }
		public string PrivacyAnchor { get; set; }
		public string NEF_Attack_MedicineID { get; set; }
		public bool IsOn { get; set; }
		public bool ShareCmlResearchData { get; set; }
		public bool IsAlarmOn { get; set; }
		public bool IsAlarmSoundOn { get; set; }
		public bool UseSmartAlarms { get; set; }
		private string _AlarmText;
		public string AlarmText
		{
			get
			{
				// An unset value reads as the localized default text, so a null column never
				// reaches callers; AlarmVolume does the same with "Gemiddeld".
				if (_AlarmText == null)
					return AppResources.nef_alarm_default_alarm_text;
				return _AlarmText;
			}
			set
			{
				_AlarmText = value;
			}
		}
		private string _AlarmVolume;
		public string AlarmVolume
		{
			get
			{
				if (_AlarmVolume == null)
					return "Gemiddeld";
				return _AlarmVolume;
			}
			set
			{
				_AlarmVolume = value;
			}
		}
		public string LogoFileName { get; set; }
		/// <summary>
		/// JSON backing for Links and MedicineIDs on the derived class; these are public so SQLite
		/// stores them as columns.
		/// </summary>
		public string _serializedLinks { get; set; }
		public string _serializedActivationGuids { get; set; }
		public string LogoUrl { get; set; }
	}

	public class ContentModule : ContentModuleTable
	{

		public const string NEF = "nef";
		public const string RIJVAARDIGHEID = "rijvaardigheidscheck";

		public ContentModule() {}

		/// <summary>
		/// Gets the module locally. If it is not there it returns null.
		/// </summary>
		/// <returns>The module.</returns>
		/// <param name="name">Name.</param>
		public static ContentModule GetModuleFromPublicName (string name)
		{
			// Null or empty names return null before GetModuleNameFromPublicName, which lowercases
			// its input.
			if (name.IsNullOrEmpty())
				return null;
			string moduleName = GetModuleNameFromPublicName (name);
			return ContentModule.FirstOrDefault((m) => m.Name == moduleName);
		}

		/// <summary>
		/// Matching is case-insensitive through ToLower; e.g. "Epilepsiefonds" becomes
		/// "epilepsiefonds" and maps to NEF, while an unknown name comes back lowercased as the
		/// module name.
		/// </summary>
		public static string GetModuleNameFromPublicName(string name) {
			name = name.ToLower ();
			switch (name) {
			case "epilepsie":
				return NEF;
			case "epilepsiefonds":
				return NEF;
			case "rijvaardigheid":
				return RIJVAARDIGHEID;
			case RIJVAARDIGHEID:
				return RIJVAARDIGHEID;
			default:
				return name;
			}
		}

		public string Description
		{
			get
			{
				// The platform-specific text wins only when set; otherwise, and on other
				// platforms, DescriptionGeneral is used.
				if (MedApi.Platform == Platform.Android && DescriptionAndroid != null)
					return DescriptionAndroid;
				else if (MedApi.Platform == Platform.iOS && DescriptionIOS != null)
					return DescriptionIOS;
				else
					return DescriptionGeneral;
			}
		}


		public void UpdateIsOn()
		{
			if (Name == NEF)
			{
				// The own seizure-medication product is created only if none with that name
				// exists; its Id is stored and saved so the link persists.
				if (IsOn)
				{
					bool exists = false;
					var products = UserProduct.GetAll();
					foreach (var product in products)
						if (product.OwnName != null && product.OwnName == AppResources.ContentModuleSeizureMedication)
							exists = true;
					if (!exists)
					{
						NEF_Attack_MedicineID = UserProduct.AddOwn ("", AppResources.ContentModuleSeizureMedication, "", "", "", "tabletten").Id;
						Save();
					}
				}
				else
				{
					// Turning off clears the link first, then deletes every own product carrying
					// the seizure-medication name.
					NEF_Attack_MedicineID = null;
					Save();
					var products = SynchedBase<UserProduct, UserProductTable, UserProductTable.Child>.GetAll();
					foreach (var product in products)
						if (product.OwnName != null && product.OwnName == AppResources.ContentModuleSeizureMedication)
							product.Delete();
				}
			}
			else if (Name == RIJVAARDIGHEID)
			{
				// The cache object is written back and saved so the driving-ability setting
				// follows IsOn; with no instance or cache nothing happens.
				var cache = LocalDefaults.Instance?.DrivingAbilityCache;
				if (cache != null)
				{
					cache.DrivabilityEnabled = IsOn;
					LocalDefaults.Instance.DrivingAbilityCache = cache;
					LocalDefaults.Instance.Save();
				}
			}
			// Runs for every module, including ones without special handling: sends the names of
			// all modules whose IsOn is set, and only logs failures so the caller is neither
			// blocked nor interrupted.
			Task.Run(async () =>
			{
				try
				{
					var onModules = new List<string>();
					var modules = GetAll();
					foreach (var module in modules)
						if (module.IsOn)
							onModules.Add(module.Name);
					var request = new RequestModules() { Modules = onModules.ToArray() };
					await MedApi.Instance().PutEnabledModules(request);
				}
				catch (Exception e) { Logger.Log(e); }
			});
		}


		#region Lijsten

		[Ignore]
		public List<ContentModuleLink> Links
		{
			get
			{
				// A null column is first replaced by the serialized empty list through the setter.
				// Each read deserializes a fresh list, so changes to the returned list are kept
				// only if the list is assigned back.
				if (_serializedLinks == null)
					Links = new List<ContentModuleLink>();
				return JsonConvert.DeserializeObject<List<ContentModuleLink>>(_serializedLinks);
			}
			set
			{
				_serializedLinks = JsonConvert.SerializeObject(value);
			}
		}


		[Ignore]
		public List<string> MedicineIDs
		{
			get
			{
				if (_serializedActivationGuids == null)
					return new List<string>();
				return JsonConvert.DeserializeObject<List<string>>(_serializedActivationGuids) ?? new List<string>();
			}
			set
			{
				// Null clears the column; a null column or JSON null reads back as an empty list.
				_serializedActivationGuids = value == null ? null : JsonConvert.SerializeObject(value);
			}
		}

		#endregion

		public string ActivationText
		{
			get
			{
				if (Name == NEF)
					return AppResources.ContentModuleUseNEF;
				else
					return "";
			}
		}

		public string InitialActivationText
		{
			get
			{
				if (Name == NEF)
					return AppResources.ContentModuleHasNefMedicines;
				else
					return "";
			}
		}

		public static bool IsNEFModuleOn
		{
			get
			{
				// The literal 'nef' matches the NEF constant; with no such row these shortcuts
				// give false or null.
				return FirstOrDefault("Name = 'nef'")?.IsOn ?? false;
			}
		}

		public static bool IsNEFAlarmOn
		{
			get
			{
				return FirstOrDefault("Name = 'nef'")?.IsAlarmOn ?? false;
			}
		}

		public static string NEFAlarmText
		{
			get
			{
				return FirstOrDefault("Name = 'nef'")?.AlarmText;
			}
		}

		public static string NEFAlarmVolume
		{
			get
			{
				return FirstOrDefault("Name = 'nef'")?.AlarmVolume;
			}
		}

		public override string Save()
		{
			return base.Save();
		}

	}
}
