using SelmeTia.Models.Helpers;
using System;

namespace SelmeTia.Util
{
	public static class AppUri
	{
		/// <summary>
		/// Deep link
		/// </summary>
		public const string Scheme = "selmetia";

		/// <summary>
		/// Host of the dynamic links, which have the form host/download/base64string
		/// </summary>
		public const string WebScheme = "open.deeplink.example";

		/// <summary>
		/// Names of query string parameters that travel with deep links. UriToEnum reads only the
		/// host and path segments and never the query, so callers must read these parameters
		/// themselves.
		/// </summary>
		public static class Query
		{
			public const string ResponseGuid = "responseGuid";
			public const string MessageGuid = "messageGuid";
			public const string ProductIds = "productIds";
			public const string HistoryProductId = "historyProductId";
			public const string HistoryMomentId = "historyMomentId";
			public const string SelmeTiaEvent = "SelmeTiaEvent";
			public const string Select = "select";
			public const string MomentId = "momentId";

			/// <summary>
			/// Unlike the constants above, ForceTour and ScrollTo are static fields. They can be
			/// reassigned at runtime and cannot be used as case labels in a switch.
			/// </summary>
			public static string ForceTour = "forcetour";
			public static string ScrollTo = "scrollTo";
		}

		public static class Host
		{
			public const string Appstore = "appstore";
			public const string Diary = "diary";
			public const string MedicalRecord = "medicalrecord";
			public const string Insights = "insights";
			public const string Medication = "medication";
			public const string Medicines = "medicines";
			public const string Medicine = "medicine";
			public const string Pharmacy = "pharmacy";
			public const string Settings = "more";
			public const string Intake = "intake";
			public const string Push = "push";
			public const string Dashboard = "dashboard";
			public const string Medipedia = "medipedia";
			public const string DashboardRetentionAction = "dashboardretentionaction";
			public const string Account = "account";
			public const string Pictures = "pictures";
		}

		/// <summary>
		/// First path segments after the host. They are compared case-sensitively against the
		/// trimmed segment, so mixed-case values such as SearchManual and editMoment must match
		/// exactly.
		/// </summary>
		public static class Path
		{
			public const string Overview = "overview";
			public const string Order = "order";
			public const string HistoryMoment = "historymoment";
			public const string Moment = "moment";
			public const string MomentEdit = "editMoment";
			public const string Moments = "moments";
			public const string Home = "home";
			public const string Respond = "respond";
			public const string Stock = "stock";
			public const string Detail = "detail";
			public const string NewOrder = "newOrder";
			public const string Message = "message";
			public const string SetAllTaken = "setAllTaken";
			public const string SetAllNotTaken = "setAllNotTaken";
			public const string Search = "search";
			public const string SearchManual = "SearchManual";
			public const string Scan = "scan";
			public const string TimePopup = "timePopup";
			public const string HistoryWeekSchedule = "historyWeekSchedule";
			public const string Backup = "backup";
			public const string ShareSelmetia = "shareSelmetia";
			public const string ExampleNotification = "exampleNotification";
			public const string EditPhoto = "editPhoto";
			public const string GenericData = "genericData";
			public const string MedicalData = "medicalData";
			public const string LabResults = "labResults";
			public const string MedicalComplaints = "medicalComplaints";
			public const string Photos = "photos";
			public const string SoundRecordings = "soundRecordings";
			public const string Reporting = "reporting";
			public const string WebLogin = "webLogin";
			public const string ChangePassword = "changePassword";
			public const string Notes = "notes";
			public const string Take = "take";
			public const string Get = "get";
			public const string Remove = "remove";
		}

		/// <summary>
		/// Route strings that start with a slash and sometimes span several segments. None of the
		/// parsers in this class compare against them; the parsers only use the Path segments
		/// above.
		/// </summary>
		public const string PathBackup = "/backupstart";
		public const string PathBackupSetupFlow = "/backupsetup";
		public const string PathDiary = "/diary";
		public const string PathAllMoments = "/moments";
		public const string PathMore = "/more";
		public const string PathFeelingsOverview = "/feelings";
		public const string PathAllMedicines = "/medicines";
		public const string PathMedipedia = "/medipedia";
		public const string PathShareApp = "/share";
		public const string PathTimeline = "/timeline";
		public const string PathGettingStarted = "/gettingstarted";
		public const string PathAddMedicine = "/add/medicine";
		public const string PathGeneralData = "/dossier/general";
		public const string PathLabResults = "/dossier/labresults";
		public const string PathMedicalData = "/dossier/medical";
		public const string PathPersonalDataOverview = "/dossier/overview";
		public const string PathInsights = "/history/insights";
		public const string PathOneTimeIntake = "/history/newintake";
		public const string PathWeekSchedule = "/history/week";
		public const string PathNewOrder = "/pharmacy/neworder";
		public const string PathMyPharmacy = "/pharmacy/mypharmacy";
		public const string PathReport = "/report/select";
		public const string PathSettingsNotifications = "/settings/notifications";
		public const string PathSettingsPrivacy = "/settings/privacy";
		public const string PathPincode = "/settings/security";
		public const string PathSendFeedback = "/send/feedback";
		public const string PathDebugEndpointSwitch = "/debug/endpointswitching";
		public const string PathSetAlarms = "/set/alarms";
		public const string PathUnsetAlarms = "/unset/alarms";
		public const string PathSetPkb = "/set/pkb";
		public const string PathUnsetPkb = "/unset/pkb";

		public const string PathMedicine = "/medicine";
		public const string PathModule = "/module";
		public const string PathMoment = "/moment";

		public const string PathSharedOptions = "/advanced";
		public const string SharedOptionPullAllData = "pullall";
		public const string SharedOptionCheckAzureMigration = "checkazuremigration";

		public const string PathPharmacySpecific = "/pharmacy/open";
		public const string PathRequestCardInsert = "/request/card";
		public const string PathSetPharmacy = "/set/pharmacy";
		public const string PathSetModule = "/set/module";
		public const string PathUnsetModule = "/unset/module";

		/// <summary>
		/// Returns null for a null segment, which then matches no case label. Trim removes every
		/// leading and trailing slash. For example, "historymoment/", which Uri.Segments yields
		/// when more path follows, becomes "historymoment".
		/// </summary>
		private static string TrimSlashes(this string self)
		{
			return self?.Trim('/');
		}

		public static string EnumToPath(PathOptions option)
		{
			switch (option)
			{
				case PathOptions.IntakeHistoryMoment: return "selmetia://intake/historymoment";
				case PathOptions.MomentEdit: return "selmetia://intake/editMoment";
				case PathOptions.SetAllTakenOfHistoryMoment: return "selmetia://intake/setAllTaken";
				case PathOptions.SetAllNotTakenOfHistoryMoment: return "selmetia://intake/setAllNotTaken";
				case PathOptions.IntakeHistoryWeekSchedule: return "selmetia://intake/historyWeekSchedule";
				case PathOptions.IntakeTimePopup: return "selmetia://intake/timePopup";
				case PathOptions.ExampleNotification: return "selmetia://intake/exampleNotification";
				case PathOptions.PharmacyHome: return "selmetia://pharmacy/home";
				case PathOptions.PharmacyOrder: return "selmetia://pharmacy/order";
				case PathOptions.PharmacyNewOrder: return "selmetia://pharmacy/newOrder";
				case PathOptions.PushResponse: return "selmetia://push/respond";
				case PathOptions.MedicineStock: return "selmetia://medication/stock";
				case PathOptions.MedicineDetail: return "selmetia://medication/detail";
				case PathOptions.MedicineMomentSelectSetup: return "selmetia://medication/MedicineMomentSelectSetup";
				case PathOptions.MedicineSearch: return "selmetia://medication/search";
				case PathOptions.MedicineSearchAddManual: return "selmetia://medication/SearchManual";
				case PathOptions.MedicineScan: return "selmetia://medication/scan";
				case PathOptions.DashboardMessage: return "selmetia://dashboard/message";
				case PathOptions.Diary: return RetentionPtadToURI(RetentionPtad.Diary);
				case PathOptions.Profile:
				case PathOptions.MedicalRecord: return RetentionPtadToURI(RetentionPtad.MedicalRecord);
				case PathOptions.Settings: return RetentionPtadToURI(RetentionPtad.Settings);
				case PathOptions.MedicineOverview: return RetentionPtadToURI(RetentionPtad.Medicines);
				case PathOptions.AppStore: return RetentionPtadToURI(RetentionPtad.AppStore);
				case PathOptions.ShareSelmeTia: return "selmetia://more/shareSelmetia";
				case PathOptions.Backup:
				case PathOptions.AccountLogin:
				case PathOptions.AccountRegisterOrLogin: return "selmetia://more/backup";
				case PathOptions.AccountGenericData: return "selmetia://account/genericData";
				case PathOptions.AccountMedicalData: return "selmetia://account/medicalData";
				case PathOptions.AccountLabResults: return "selmetia://account/labResults";
				case PathOptions.AccountMedicalComplaints: return "selmetia://account/medicalComplaints";
				case PathOptions.AccountChangePassword: return "selmetia://account/changePassword";
				case PathOptions.PicturesTakePicture: return "selmetia://pictures/take";
				case PathOptions.PicturesGetPicture: return "selmetia://pictures/get";
				case PathOptions.PicturesRemovePicture: return "selmetia://pictures/remove";
			}

			return null;
		}

		public static PathOptions UriToEnum(string uriString)
		{
			if (!Uri.TryCreate(uriString, UriKind.Absolute, out var uri) || uri.Scheme != Scheme)
			{
				return PathOptions.Unknown;
			}

			switch (uri.Host)
			{
				case Host.Intake:
					{
						return ParseIntake(uri.Segments);
					}
				case Host.Pharmacy:
					{
						return ParsePharmacy(uri.Segments);
					}
				case Host.Push:
					{
						return ParsePush(uri.Segments);
					}
				case Host.Medication:
					{
						return ParseMedication(uri.Segments);
					}
				case Host.Medicines: return PathOptions.MedicineOverview;
				case Host.Medicine: return PathOptions.ProductDetail;
				// The medipedia host resolves to MedicineSearch, the same value that
				// medication/search yields.
				case Host.Medipedia: return PathOptions.MedicineSearch;
				case Host.Diary: return PathOptions.Diary;
				case Host.Appstore: return PathOptions.AppStore;
				case Host.Insights: return PathOptions.Insights;
				case Host.Settings: return ParseSettings(uri.Segments);
				case Host.MedicalRecord: return PathOptions.MedicalRecord;
				case Host.DashboardRetentionAction: return PathOptions.DashboardRetentionAction;
				default:
					{
						return PathOptions.Unknown;
					}
			}
		}

		/// <summary>
		/// Segments[0] holds the root "/", so fewer than two entries means the link has no path
		/// after the host. Only the first path segment decides the result; later segments and the
		/// query are ignored. The parsers below follow the same check and pattern.
		/// </summary>
		static PathOptions ParseIntake(string[] segments)
		{
			if (segments.Length < 2)
			{
				return PathOptions.Unknown;
			}

			switch (segments[1].TrimSlashes())
			{
				case Path.HistoryMoment:
					{
						return PathOptions.IntakeHistoryMoment;
					}

				case Path.SetAllTaken:
					{
						return PathOptions.SetAllTakenOfHistoryMoment;
					}

				case Path.SetAllNotTaken:
					{
						return PathOptions.SetAllNotTakenOfHistoryMoment;
					}

				case Path.TimePopup:
					{
						return PathOptions.IntakeTimePopup;
					}
				// The segment "moment" maps to IntakeMoments, a value for which EnumToPath has no
				// case.
				case Path.Moment:
					{
						return PathOptions.IntakeMoments;
					}
				case Path.MomentEdit:
					{
						return PathOptions.MomentEdit;
					}						
				case Path.HistoryWeekSchedule:
					{
						return PathOptions.IntakeHistoryWeekSchedule;
					}				
				case Path.ExampleNotification:
					{
						return PathOptions.ExampleNotification;
					}				
			}

			return PathOptions.Unknown;
		}

		private static PathOptions ParsePharmacy(string[] segments)
		{
			if (segments.Length < 2)
			{
				return PathOptions.Unknown;
			}

			switch (segments[1].TrimSlashes())
			{
				case Path.Home:
					{
						return PathOptions.PharmacyHome;
					}

				case Path.Order:
					{
						return PathOptions.PharmacyOrder;
					}

				case Path.NewOrder:
					{						
						return PathOptions.PharmacyNewOrder;
					}
			}

			return PathOptions.Unknown;
		}

		/// <summary>
		/// Recognises only "respond", the segment EnumToPath produces for PushResponse.
		/// </summary>
		static PathOptions ParsePush(string[] segments)
		{
			if (segments.Length < 2)
			{
				return PathOptions.Unknown;
			}

			switch (segments[1].TrimSlashes())
			{
				case Path.Respond:
					{
						return PathOptions.PushResponse;
					}
			}

			return PathOptions.Unknown;
		}

		static PathOptions ParseMedication(string[] segments)
		{
			if (segments.Length < 2)
			{
				return PathOptions.Unknown;
			}

			switch (segments[1].TrimSlashes())
			{
				case Path.Search:
					{
						return PathOptions.MedicineSearch;
					}
				case Path.SearchManual:
					{
						return PathOptions.MedicineSearchAddManual;
					}
				case Path.Scan:
					{
						return PathOptions.MedicineScan;
					}
				case Path.Stock:
					{
						return PathOptions.MedicineStock;
					}				
				case Path.Detail:
					{
						return PathOptions.MedicineDetail;
					}				
				case Path.Overview:
					{
						return PathOptions.MedicineOverview;
					}
				// Matched by a literal rather than a Path constant. It must stay identical to the
				// segment EnumToPath emits for MedicineMomentSelectSetup.
				case "MedicineMomentSelectSetup":
					{
						return PathOptions.MedicineMomentSelectSetup;
					}
			}

			return PathOptions.Unknown;
		}

		/// <summary>
		/// Handles the "more" host. Its segments home, backup and shareSelmetia are the ones
		/// EnumToPath and RetentionPtadToURI emit for Settings, Backup and ShareSelmeTia.
		/// </summary>
		private static PathOptions ParseSettings(string[] segments)
		{
			if (segments.Length < 2)
			{
				return PathOptions.Unknown;
			}


			switch (segments[1].TrimSlashes())
			{
				case Path.Home:
					{
						return PathOptions.Settings;
					}
				case Path.Backup:
					{
						return PathOptions.Backup;
					}
				case Path.ShareSelmetia:
					{
						return PathOptions.ShareSelmeTia;
					}
			}

			return PathOptions.Unknown;
		}

		public static string RetentionPtadToURI(RetentionPtad ptad)
		{
			var prefix = "selmetia://";
			switch (ptad)
			{
				case RetentionPtad.AppStore:
					prefix += "appstore";
					break;
				case RetentionPtad.Diary:
					prefix += "diary";
					break;
				case RetentionPtad.MedicalRecord:
					prefix += "medicalrecord";
					break;
				case RetentionPtad.Medicines:
					prefix += "medication/overview";
					break;
				case RetentionPtad.Pharmacy:
					prefix += "pharmacy/home";
					break;
				case RetentionPtad.Settings:
					prefix += "more/home";
					break;
				case RetentionPtad.IntakeOverview:
				case RetentionPtad.SomeIntake:
					prefix += "intake/overview";
					break;
			}
			return prefix;
		}
	}
}
