/*
 * Drives the medication detail screen for either a catalogue product or a product the user added,
 * constructed from an id or an object of either kind. SharedConstructor creates one
 * MedicationDetailSection per section enum value. Reload fetches fresh records on a background
 * task, rebuilds each content section, unhides it and raises events so the view can refresh.
 * Sections are indexed by casting the enum to int, which requires the enum values to run from zero
 * without gaps. Nickname and colour edits clear the cached header, and Save writes the edited
 * fields back to the user product.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using SmartFormat;
using SelmeTia.Api;
using SelmeTia.Models;
using SelmeTia.Controllers;
using SelmeTia.Models.MedicineDB;
using SelmeTia.Models.UserDB;
using SelmeTia.Models.UserDB.Schedule;
using SelmeTia.Models.UserDB.PersonalInfo;
using SelmeTia.Util;
using SelmeTia.ViewModels.Schedule;

namespace SelmeTia.ViewModels.MedicationDetail
{
	public class MedicationDetailViewModel : ViewModel
	{
		public event Action MomentsUpdated;
		public event Action HeaderUpdated;
		public event Action MedicationInfoUpdated;

		public MedicationDetailSection[] Sections { get; private set; }
		public ILocalUserProduct UserProduct { get; private set; }
		public string Title { get; private set; }


		public bool MomentsLoaded { get; private set; } = false;
		public bool IsDeletable => IsUserProduct;
		public Header HeaderSection => InternalHeader;
		public Section<MedicationInfo> MedicationInfoSection => InternalMedicationInfoSection;
		public Section<Moment[]> MomentsSection => InternalMomentsSection;
		public Section<Stock> StockSection => InternalStockSection;
		public Section<TextField> NotesSection => InternalNotesSection;
		public Section<PersonalSettings> PersonalSettingsSection => InternalPersonalSettingsSection;
		public Section<MediaItem[]> InfoItemsSection => InternalInfoItemsSection;
		public Section<Prescription[]> PrescriptionsSection => InternalPrescriptionsSection;

		public MedicationDetailViewModel(Action closeView, string userProductId)
		{
			// Only the id is known; Reload replaces this record with the stored one.
			UserProduct = new UserProduct{Id = userProductId};
			SharedConstructor(closeView);
		}

		public MedicationDetailViewModel(ILocalUserProduct userProduct, Action closeView)
		{
			UserProduct = userProduct;
			SharedConstructor(closeView);
		}

		public MedicationDetailViewModel(string productGuid, Action closeView)
		{
			// Only the guid is known; Reload fetches the full product by it.
			Product = new Product{guid = productGuid};
			SharedConstructor(closeView);
		}

		public MedicationDetailViewModel(Product product, Action closeView)
		{
			Product = product;
			SharedConstructor(closeView);
		}

		private Action CloseView;
		private event Action NicknameUpdated;
		private event Action ColorUpdated;
		private Header _header;
		private Product Product;

		/// <summary>
		/// Built on first use from whichever source is present and cached until UpdateHeader or
		/// Reload clears _header.
		/// </summary>
		private Header InternalHeader
		{
			get
			{
				if (_header == null)
				{
					_header = IsUserProduct ? Header.ForProduct(UserProduct) : Header.ForProduct(Product);
				}

				return _header;
			}
		}

		private Section<MedicationInfo> InternalMedicationInfoSection { get; set; }

		private void LoadMedicationInfoSection()
		{
			// With neither a user product nor a product there is nothing to describe, so the
			// section keeps its current state.
			if (!IsUserProduct && Product == null)
			{
				return;
			}

			var newSection = new Section<MedicationInfo>();
			newSection.Title = MedicineResources.MedicineDetailMedicineInfoHeader;

			if (!IsUserProduct)
			{
				newSection.Content = MedicationInfo.ForProduct(Product);
			}
			else
			{
				newSection.Content = MedicationInfo.ForProduct(UserProduct);
			}

			InternalMedicationInfoSection = newSection;
			Sections[(int)MedicationDetailSectionType.MedicationInfo].Hidden = false;
		}

		/// <summary>
		/// Starts with an empty array so the view can bind before the moments load.
		/// </summary>
		private Section<Moment[]> InternalMomentsSection = new Section<Moment[]> { Title = MedicineResources.MedicineDetailMomentsHeader, Content = new Moment[0] };
		private Section<Stock> InternalStockSection { get; set; }
		private async Task LoadStockSection()
		{
			string footer = null;

			// With custom stock notifications on, the footer describes the configured reminder,
			// and only when Stock is not negative; otherwise it stays null.
			if (Util.Feature.CustomStockNotifications)
			{
				if (UserProduct.Stock >= 0)
				{
					switch (UserProduct.StockNotificationType)
					{
						case Models.Intakes.StockNotificationType.None:
							footer = MedicineResources.StockReminderNone;
							break;
						case Models.Intakes.StockNotificationType.Days:
							footer = Smart.Format(MedicineResources.StockReminderOnDays, UserProduct.StockNotificationDays);
							break;
						case Models.Intakes.StockNotificationType.Amount:
							// The unit word is chosen for the reminder amount, using 0 when no
							// amount is set.
							footer = string.Format(MedicineResources.StockReminderOnAmounts, UserProduct.StockNotificationAmount, UserProduct.Unit(UserProduct.StockNotificationAmount.GetValueOrDefault()));
							break;
						default:
							footer = MedicineResources.StockReminderNone;
							break;
					}
				}
			}
			else
			{
				var stockController = new StockController(UserProduct);
				// The day count runs on a background task with 21 as its limit.
				var daysLeft = await Task.Run(() => stockController.DaysLeftWithMaxDays(21));

				if (stockController.HasFutureIntakes())
				{
					// A negative count gives no footer, 1 gives the singular text, and more than
					// 21 gives the "many" text. Any other count fills the plural text, so 5 gives
					// the plural text with 5. Without future intakes there is no footer at all.
					footer = daysLeft < 0 ? null : (daysLeft == 1 ? MedicineResources.MedicineDetailStockLeftFooterSingle
						: (daysLeft > 21 ? MedicineResources.MedicineDetailStockLeftFooterMany
						: string.Format(MedicineResources.MedicineDetailStockLeftFooterPlural, daysLeft)));
				}
			}

			InternalStockSection =
				new Section<Stock>
				{
					Title = MedicineResources.MedicineDetailStockHeader,
					Content = Stock.ForProduct(UserProduct),
					Footer = footer
				};

			Sections[(int)MedicationDetailSectionType.Stock].Hidden = false;
		}

		private Section<TextField> InternalNotesSection { get; set; }
		private void LoadNotesSection()
		{
			InternalNotesSection = new Section<TextField>
			{
				Title = MedicineResources.MedicineDetailNotesHeader,
				Content = new TextField
				{
					Placeholder = MedicineResources.MedicineDetailNotesPlaceholder,
					Value = UserProduct.Note,
				},
			};

			// Note edits are copied onto UserProduct.Note at once, but reach storage only when
			// Save runs.
			InternalNotesSection.Content.ValueChanged += delegate
			{
				UserProduct.Note = InternalNotesSection.Content.Value;
			};

			Sections[(int)MedicationDetailSectionType.Notes].Hidden = false;
		}

		private Section<PersonalSettings> InternalPersonalSettingsSection { get; set; }
		private async Task LoadPersonalSettings()
		{
			// The practitioner child must be loaded before the prescriber text below reads it.
			await Task.Run(() =>
			{
				UserProduct.LoadChild(UserProductTable.Child.Practitioner);
			});

			var nickname = new TextField
			{
				Value = UserProduct.Nickname ?? "",
				Placeholder = MedicineResources.MedicineDetailNicknamePlaceholder
			};

			// Nickname and colour edits update the user product right away and fire private events
			// that rebuild the header.
			nickname.ValueChanged += delegate {
				UserProduct.Nickname = nickname.Value;
				NicknameUpdated?.Invoke();
			};

			var colors = new Colors();
			colors.SelectedColor = UserProduct.Color;
			colors.AllColors = new [] { "#F44336", "#448AFF", "#8BC34A", "#FFC107", "#795548", "#9E9E9E", "" };

			colors.ValueChanged += delegate {
				UserProduct.Color = colors.SelectedColor;
				ColorUpdated?.Invoke();
			};

			// An expiration date of DateTime.MinValue, which Save stores for an empty field, is
			// shown as empty; any other date uses dateFormat. The prescriber falls back to the
			// placeholder when there is no practitioner or its name is empty. Prescriber is set
			// before PersonalInfoPractitioner because that setter writes into Prescriber.
			InternalPersonalSettingsSection = new Section<PersonalSettings>
			{
				Title = MedicineResources.MedicineDetailPersonalSettingsTitle,
				Content = new PersonalSettings
				{
					Nickname = nickname,
					ExpirationDate = new TextField
					{
						Title = MedicineResources.MedicineDetailExpirationDateFieldTitle,
						Value = UserProduct.ExpirationDate == DateTime.MinValue ? "" : UserProduct.ExpirationDate.ToString(dateFormat),
						Placeholder = AppResources.EmptyTextfieldPlaceholder
					},
					Prescriber = new TitledValue<string>
					{
						Title = MedicineResources.MedicineDetailPrescriberFieldTitle,
						Value = UserProduct.Practitioner?.Name.IsNullOrEmpty() ?? true ? AppResources.EmptyTextfieldPlaceholder : UserProduct.Practitioner.Name
					},
					PersonalInfoPractitioner = UserProduct.Practitioner,
					Colors = colors
				}
			};

			Sections[(int)MedicationDetailSectionType.PersonalSettings].Hidden = false;
		}

		private Section<MediaItem[]> InternalInfoItemsSection { get; set; }
		private async Task LoadInfoItemsSection()
		{
			// Building the items can walk nested media, so it runs on a background task. The
			// section stays hidden when no items result.
			var infoItems = await Task.Run(() => MediaItem.ItemsForProduct(Product));

			InternalInfoItemsSection = new Section<MediaItem[]>
			{
				Title = MedicineResources.MedicineDetailMoreInfoTitle,
				Content = infoItems,
			};

			Sections[(int)MedicationDetailSectionType.InfoItems].Hidden = infoItems.Length == 0;
		}

		/// <summary>
		/// Used both to display and to parse the expiration date, so a shown date survives a round
		/// trip through Save.
		/// </summary>
		private const string dateFormat = "dd-MM-yyyy";

		private Section<Prescription[]> InternalPrescriptionsSection { get; set; } =
			new Section<Prescription[]>
			{
				Title = "Innames",
				Content = new Prescription[0]
			};

		private async Task LoadPrescriptionsSection()
		{
			Section<Prescription[]> newSection =
			new Section<Prescription[]>
			{
				Title = "Innames"
			};

			// Prescriptions are loaded and mapped on a background task. The new section replaces
			// the old one only after that task completes.
			await Task.Run(() =>
			{
				UserProduct.LoadChild(UserProductTable.Child.Prescriptions);

				var prescriptions = UserProduct.Prescriptions;

				newSection.Content = prescriptions.Select(prescription =>
					new Prescription()
					{
						PrescriptionId = prescription.Id,
						Title = prescription.GetPrescriptionTitle(),
						ScheduleTitle = "Inname",
						ScheduleString = prescription.GetScheduleString(),
						AmountTitle = "Aantal",
						AmountString = prescription.GetAmountString()
					}
				).ToArray();
			});

			InternalPrescriptionsSection = newSection;
		}

		private bool IsUserProduct => UserProduct != null;

		private async Task LoadMoments(UserProduct userProduct)
		{
			// The moments view reads the prescriptions section, so it is filled before
			// MomentsLoaded is set and MomentsUpdated tells the view to switch from its empty
			// state.
			await LoadPrescriptionsSection();

			MomentsLoaded = true;
			Sections[(int)MedicationDetailSectionType.Moments].Hidden = false;

			MomentsUpdated?.Invoke();
		}

		public override async Task Reload()
		{
			UserProduct userProduct = null;
			Product product = null;

			// Fetches by user product id, or by product guid, and each record brings its linked
			// counterpart.
			await Task.Run(() =>
			{
				if (IsUserProduct)
				{
					userProduct = Models.UserDB.UserProduct.Get(UserProduct.Id);
					product = userProduct.Product;
				}
				else if (Product != null)
				{
					product = Product.Get(Product.guid);
					userProduct = product.UserProduct;
				}
			});

			// If the fetched product has no linked user product, UserProduct becomes null and the
			// screen switches to catalogue mode.
			UserProduct = userProduct;

			if (IsUserProduct)
			{
				LoadMoments(userProduct);
			}
			else if (Product == null)
			{
				CloseView();
				return;
			}

			Product = product;

			// Clearing the cache makes the header getter rebuild from the newly loaded records.
			_header = null;
			HeaderUpdated?.Invoke();

			// User-product sections are rebuilt one after another. The add-medication section
			// shows only for catalogue products.
			if (IsUserProduct)
			{
				await LoadStockSection();
				await LoadPersonalSettings();
				LoadNotesSection();
				Sections[(int) MedicationDetailSectionType.AddMedication].Hidden = true;
			}
			else
			{
				Sections[(int) MedicationDetailSectionType.AddMedication].Hidden = false;
			}

			await LoadInfoItemsSection();
			LoadMedicationInfoSection();

			MedicationInfoUpdated?.Invoke();
		}

		/// <summary>
		/// Hides every section that applies only to a user product.
		/// </summary>
		private void HideUserProductSections()
		{
			Sections[(int)MedicationDetailSectionType.Stock].Hidden = true;
			Sections[(int)MedicationDetailSectionType.Notes].Hidden = true;
			Sections[(int)MedicationDetailSectionType.PersonalSettings].Hidden = true;
			Sections[(int)MedicationDetailSectionType.Moments].Hidden = true;
		}

		public override async Task Save()
		{
			if (!IsUserProduct)
			{
				Logger.Log("Product cannot be saved");
				return;
			}
			
			// Values from the section fields overwrite the record's values. An empty date field
			// stores DateTime.MinValue. Any other text must match dd-MM-yyyy, or ParseExact throws
			// a FormatException.
			await Task.Run(() =>
			{
				var personalSettings = PersonalSettingsSection.Content;

				UserProduct.LoadChildren();

				UserProduct.Nickname = personalSettings.Nickname.Value;
				UserProduct.Color = personalSettings.Colors.SelectedColor;
				UserProduct.ExpirationDate = personalSettings.ExpirationDate.Value.IsNullOrEmpty() ? DateTime.MinValue
					: DateTime.ParseExact(personalSettings.ExpirationDate.Value, dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
				UserProduct.Practitioner = personalSettings.PersonalInfoPractitioner;
				UserProduct.Note = NotesSection.Content.Value;
				UserProduct.Save();
			});
		}

		public void MakeUserProduct()
		{
			// The callback stores the new user product and reloads so the user-product sections
			// appear.
			Models.UserDB.UserProduct.AddUserProduct(Product.guid, UserProductType.Product, (userProduct, result) =>
			{
				UserProduct = userProduct;

				Reload();
			}, null);
		}

		public void DeleteUserProduct()
		{
			// Sections are hidden first. With UserProduct cleared, Reload takes the Product branch
			// and rebuilds the catalogue view.
			HideUserProductSections();

			UserProduct.Delete();
			UserProduct = null;

			Reload();
		}

		private void SharedConstructor(Action closeView)
		{
			CloseView = closeView;
			NicknameUpdated += UpdateHeader;
			ColorUpdated += UpdateHeader;

			// One section per enum value, all hidden until their load step unhides them. Moments
			// are visible from the start for user products.
			Sections = new MedicationDetailSection[Enum.GetValues(typeof(MedicationDetailSectionType)).Length];

			for (int i = 0; i < Sections.Length; i++)
			{
				Sections[i] = new MedicationDetailSection{ SectionType = (MedicationDetailSectionType)i, Hidden = true};
			}

			Sections[(int)MedicationDetailSectionType.Moments].Hidden = !IsUserProduct;
		}

		private void UpdateHeader()
		{
			_header = null;
			HeaderUpdated?.Invoke();
		}
	}
}
