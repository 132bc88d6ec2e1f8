/*
 * Edits one intake moment: its name, icon, alarm switch, a time of day shared by all days or set
 * per weekday, and the medicine doses attached to it. OnCreateView builds the controls and seeds
 * them from Arguments. Once the database is connected, OnDatabaseConnected loads the Moment named
 * by the "Id" argument, or creates a new one, and UpdateViews copies it into the controls.
 * MomentTimeHelper holds the working times, which the time dialogs and the alternative-times
 * switch replace or change. UpdateModel writes controls and helper back into the Moment, saving
 * only on a difference. SaveOnClose and deletion then rebuild future intake history and reschedule
 * medicine alarms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Support.V7.Widget.Helper;
using Android.Text.Format;
using Android.Views;
using Android.Widget;
using SelmeTia.Models.Intakes;
using SelmeTia.Models.UserDB;
using SelmeTia.Models.UserDB.Schedule;
using SelmeTia.Services;
using SelmeTia.Droid.Components.Generic.Fragments;
using SelmeTia.Droid.Components.Intake.Adapters;
using SelmeTia.Droid.Components.Intake.Activities;
using SelmeTia.Droid.Components.Generic.Adapters;
using SelmeTia.Droid.Helpers;
using SelmeTia.Droid.Helpers.Notifications;
using SelmeTia.Util;

namespace SelmeTia.Droid.Components.Intake.Fragments
{
	public class IntakeDetailsFragment : DataFragment, TimePickerDialog.IOnTimeSetListener, CompoundButton.IOnCheckedChangeListener
	{

		/// <summary>
		/// Null until OnDatabaseConnected runs. Most handlers and SaveOnClose dereference it, so
		/// they assume the database connected first.
		/// </summary>
		public Moment intake;
		EditText txtTitle;
		Switch tgSetAlarm;
		Switch swAlternativeTimes;
		TextView txtTime;
		TextView txtAlternativeTimesExplanation;
		ImageView imgIcon;
		Button btnAddNew;
		IconType _iconType;
		/// <summary>
		/// Keyed by (Day)i for row i of the Monday-to-Sunday layout ids. Item1 is the row, whose
		/// visibility follows the alternative-times switch. Item2 is that row's time text, which
		/// DayTimeClicked matches against the click sender.
		/// </summary>
		Dictionary<Day, (View, TextView)> AlternativeTimeViews = new Dictionary<Day, (View, TextView)>();
		RecyclerView _MedicinesLv;
		List<MomentDoses> _Medicines;

		/// <summary>
		/// Null until UpdateViews. Its TimeOfDay array holds minutes after midnight and is what
		/// UpdateModel compares with and copies into intake.
		/// </summary>
		MomentTimeHelper MomentTimeHelper;

		/// <summary>
		/// Used with Activity.StartActivityForResult, so those results reach the host activity.
		/// This fragment's OnActivityResult only handles request code 1.
		/// </summary>
		public const int RESULT_ADD_MED = 2;

		public bool IsDeleted;

		/// <summary>
		/// Set just before opening the product chooser, so the OnPause that follows skips the save.
		/// UpdateModel(true) has already saved by then, and SaveOnClose clears the flag.
		/// </summary>
		bool GoingToAddMedicines;
		/// <summary>
		/// Set by the Save menu item. It makes SaveOnClose save even a never-inserted intake, and
		/// it becomes UpdateModel's allowEmpty.
		/// </summary>
		bool ForceSave;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fragment_intake_details, container, false);

			// Cleared so OnDatabaseConnected reloads the Moment whenever the view is recreated.
			intake = null;

			txtTime = view.FindViewById<TextView>(Resource.Id.txt_Time);

			if (Arguments.ContainsKey("Hour"))
			{
				// For example, Hour 8 and Minute 5 give "08:05".
				txtTime.Text = $"{Arguments.GetInt("Hour"):00}" + ":" + $"{Arguments.GetInt("Minute"):00}";
			}

			txtTitle = view.FindViewById<EditText>(Resource.Id.txt_Title);
			if (Arguments.ContainsKey("Name"))
			{
				txtTitle.Text = Arguments.GetString("Name");
			}

			tgSetAlarm = view.FindViewById<Switch>(Resource.Id.tg_Alarm);
			// A missing key leaves the alarm off.
			tgSetAlarm.Checked = Arguments.ContainsKey("Notification") && Arguments.GetBoolean("Notification");

			imgIcon = view.FindViewById<ImageView>(Resource.Id.img_Icon);
			if (Arguments.ContainsKey("Icon"))
			{
				ShowIcon((IconType)Arguments.GetInt("Icon"));
			}

			_MedicinesLv = view.FindViewById<RecyclerView>(Resource.Id.lv_Medicines);
			ViewCompat.SetNestedScrollingEnabled(_MedicinesLv, false);
			tgSetAlarm.SetOnCheckedChangeListener(this);
			txtTime.Click += (object o, EventArgs e) =>
			{
				// With per-day times the shared time is inert, because each day row opens its own
				// picker.
				if (swAlternativeTimes.Checked)
					return;

				// Seeds the dialog with Monday's time. OnTimeSet then replaces the helper with one
				// time for every day.
				new TimePickerDialog(Activity, this, MomentTimeHelper.GetHour(Day.Monday), MomentTimeHelper.GetMinute(Day.Monday),
					  DateFormat.Is24HourFormat(Activity)).Show();
				Droid.Helpers.Fb.Log("intake_details_edit_time");
			};
			imgIcon.Click += (object o, EventArgs e) =>
			{
				var intent = new Intent(Activity, typeof(IconSelectorActivity));
				StartActivityForResult(intent, 1);
				Droid.Helpers.Fb.Log("intake_details_edit_icon");
			};
			btnAddNew = view.FindViewById<Button>(Resource.Id.btn_AddNew);
			btnAddNew.Click += (sender, e) =>
			{
				if (RemoteconfigHelper.UxDeprecated("intakedetailsfragment:btnaddnew"))
				{
					Toast.MakeText(Activity, GetString(Resource.String.UpgradeToVersion), ToastLength.Long).Show();
					return;
				}

				// UpdateModel(true) saves a new intake, so intake.Id exists before it is passed to
				// the chooser.
				GoingToAddMedicines = true;
				UpdateModel(true);
				Intent i = new Intent(Context, typeof(Components.Medicine.Activities.MyProductsChooserActivity));
				Bundle bundle = new Bundle();
				bundle.PutString(SelmeTiaIntent.KEY_INTAKE_ID, intake.Id);
				i.PutExtra(SelmeTiaIntent.KEY_INTENT_BUNDLE, bundle);
				Activity.StartActivityForResult(i, RESULT_ADD_MED, bundle);
			};

			var buttonDeleteIntake = view.FindViewById<Button>(Resource.Id.btn_DeleteIntake);
			buttonDeleteIntake.Click += (sender, e) =>
			{
				DeleteIntakeMoment();
			};

			HasOptionsMenu = true;

			txtAlternativeTimesExplanation = view.FindViewById<TextView>(Resource.Id.txtAlternativeTimesExplanation);
			swAlternativeTimes = view.FindViewById<Switch>(Resource.Id.swAlternativeTimes);
			// InitTimeViews sets Checked itself through UpdateGlobalTimeView, so this handler can
			// run again while it is still running. The null check ignores changes made before
			// UpdateViews creates the helper.
			swAlternativeTimes.CheckedChange += (sender, args) =>
			{
				if (MomentTimeHelper == null)
				{
					return;
				}

				// Clicked when unchecked
				if (MomentTimeHelper.TimeOfDay.Length == 1 && swAlternativeTimes.Checked)
				{
					// Turning per-day times on rebuilds the helper from the usual time as the
					// start for each day.
					MomentTimeHelper = new MomentTimeHelper(MomentTimeHelper.UsualTime);
					InitTimeViews();
				}

				// Clicked when checked
				if (!swAlternativeTimes.Checked)
				{
					// Turning per-day times off drops any per-day edits and keeps only the usual
					// time.
					MomentTimeHelper = new MomentTimeHelper(MomentTimeHelper.UsualTime);
					InitTimeViews();
				}

				// Both
				UpdateAlternativeDates(swAlternativeTimes.Checked);
			};

			int[] altViews = new[]
			{
				Resource.Id.LytMonday,
				Resource.Id.LytTuesday,
				Resource.Id.LytWednesday,
				Resource.Id.LytThursday,
				Resource.Id.LytFriday,
				Resource.Id.LytSaturday,
				Resource.Id.LytSunday
			};
			// Each row gets the key (Day)i. InitTimeView looks up Day.Monday through Day.Sunday,
			// so those must lie in 0 to 6.
			for (int i = 0; i < 7; i++)
			{
				var v = view.FindViewById(altViews[i]);
				var text = v.FindViewById<TextView>(Resource.Id.txt_Time);
				AlternativeTimeViews.Add((Day)i, (v, text));

				text.Click += DayTimeClicked;
			}

			return view;
		}

		/// <summary>
		/// Finds the tapped day by comparing the sender's reference with each stored time text.
		/// </summary>
		void DayTimeClicked(object sender, EventArgs e)
		{
			var v = sender as View;
			if (v == null)
				return;
			foreach (var k in AlternativeTimeViews.Keys)
			{
				if (v == AlternativeTimeViews[k].Item2)
				{
					ShowTimeDialog(k);
					break;
				}
			}
		}

		void ShowTimeDialog(Day day)
		{
			new TimePickerDialog(Activity, (sender, args) =>
			{
				// Changes only this day, in place. For example, 7:30 is stored as 450.
				MomentTimeHelper.TimeOfDay[(int)day] = args.HourOfDay * 60 + args.Minute;

				InitTimeView(day);
				// HasConstantTime is checked again here, so making all days equal can switch the
				// per-day times off.
				UpdateGlobalTimeView();
			}, MomentTimeHelper.GetHour(day), MomentTimeHelper.GetMinute(day),
				 DateFormat.Is24HourFormat(Activity))
			.Show();

			Helpers.Fb.Log("intake_details_edit_time");
		}

		/// <summary>
		/// Loads only on the first connection after the view is created. Without an "Id" argument
		/// it creates an unsaved Moment. An exception in UpdateViews is logged and leaves the views
		/// partly filled.
		/// </summary>
		protected override void OnDatabaseConnected()
		{
			if (intake == null)
			{
				intake = Arguments.ContainsKey("Id")
					? Moment.Get(Arguments.GetString("Id")) : new Moment();

				try
				{
					UpdateViews();
				}
				catch (Exception e)
				{
					Logger.Log(e);
				}
			}
		}

		private void UpdateAlternativeDates(bool enabled)
		{
			foreach (var day in AlternativeTimeViews.Keys)
			{
				AlternativeTimeViews[day].Item1.Visibility = enabled ? ViewStates.Visible : ViewStates.Gone;
			}
		}

		void InitTimeViews()
		{
			UpdateGlobalTimeView();
			InitTimeView(Day.Monday);
			InitTimeView(Day.Tuesday);
			InitTimeView(Day.Wednesday);
			InitTimeView(Day.Thursday);
			InitTimeView(Day.Friday);
			InitTimeView(Day.Saturday);
			InitTimeView(Day.Sunday);
		}

		void UpdateGlobalTimeView()
		{
			// Setting Checked fires the swAlternativeTimes handler when the value changes.
			swAlternativeTimes.Checked = !MomentTimeHelper.HasConstantTime;
			txtTime.Text = MomentTimeHelper.TimeString;
			UpdateAlternativeDates(!MomentTimeHelper.HasConstantTime);
		}

		void InitTimeView(Day day)
		{
			AlternativeTimeViews[day].Item1.FindViewById<TextView>(Resource.Id.txtTitle).Text = day.ToLocalString().CapitalizeFirstCharacter();
			AlternativeTimeViews[day].Item2.Text = $"{MomentTimeHelper.GetHour(day):00}:{MomentTimeHelper.GetMinute(day):00}";
		}

		public override void OnActivityResult(int requestCode, int resultCode, Intent data)
		{
			// Handles only the icon selector's result. A missing "Id" extra becomes -1.
			if ((Android.App.Result)resultCode == Android.App.Result.Ok && requestCode == 1)
			{
				string iconTypeName = data.GetStringExtra("IconType");
				int iconResourceId = data.GetIntExtra("Id", -1);
				imgIcon.SetImageResource(iconResourceId);
				// Enum.Parse needs the "IconType" extra to name an IconType member exactly.
				_iconType = (IconType)Enum.Parse(typeof(IconType), iconTypeName);
			}
		}

		/// <summary>
		/// Reloads the doses on every resume, since they are edited in other activities. The alarm
		/// question is asked once: if the alarm is already on, the intake is only marked as asked.
		/// Otherwise the dialog appears once at least one dose exists.
		/// </summary>
		public override void OnResume()
		{
			if (intake != null)
			{
				InitMedicines();

				// If intake is not asked for alarms, ask
				if (!intake.IsAskedForAlarms)
				{
					if (tgSetAlarm.Checked)
					{
						intake.IsAskedForAlarms = true;
					}
					else if (_Medicines.Count > 0)
					{
						intake.IsAskedForAlarms = true;

						var builder = new Android.App.AlertDialog.Builder(_MedicinesLv.Context);

						builder.SetTitle(GetString(Resource.String.DialogAlarmSetDosisTitle));
						builder.SetMessage(GetString(Resource.String.DialogAlarmSetDosisMessage));

						builder.SetCancelable(true);
						builder.SetPositiveButton(Activity.GetString(Resource.String.ok), (a, b) =>
						{
							tgSetAlarm.Checked = true;
						});
						builder.SetNegativeButton(Activity.GetString(Resource.String.no_thanks), (a, b) =>
						{
							// no-op
						});

						builder.Show();
					}
				}
			}

			base.OnResume();
		}

		void SetAdapter(FlexibleRecyclerViewAdapter<MomentDoses> adapter)
		{
			// Runs only when no adapter exists yet, which keeps one decoration and one click
			// handler.
			_MedicinesLv.AddItemDecoration(new Helpers.DividerItemDecoration(Activity, LinearLayoutManager.Vertical));
			_MedicinesLv.SetAdapter(adapter);
			adapter.ItemClick += (o, e) =>
			{
				// Rows without a prescription do not open the editor.
				if (_Medicines[e].Prescription == null)
				{
					return;
				}

				// The intake is saved first so the prescription can find it.
				if (!intake.Inserted)
				{
					// Need to save the intake so the prescription can find it
					intake.Save();
				}

				var intent = PrescriptionSetupActivity.NewIntent(Context, ConstructorType.Edit, _Medicines[e].Prescription.Id);
				Activity.StartActivityForResult(intent, IntakeDetailsFragment.RESULT_ADD_MED);
			};

		}

		/// <summary>
		/// Save sets ForceSave and then takes the same close path as Home. Home also closes but
		/// returns false.
		/// </summary>
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item.ItemId == Resource.Id.menu_Save)
			{
				ForceSave = true;
				Droid.Helpers.AnalyticsSDkHelper.Instance.LogEvent("moment_added");
				OnBackPressed();
				return true;
			}

			if (item.ItemId == Android.Resource.Id.Home)
			{
				OnBackPressed();
			}

			return false;
		}

		/// <summary>
		/// Waits for the save, showing a progress dialog, before finishing the activity.
		/// </summary>
		public async void OnBackPressed()
		{
			await SaveOnClose(true);
			Activity.Finish();
		}

		public override void OnPause()
		{
			// Not awaited. With delayView false the history update is started, but SetAlarm runs
			// without waiting for it.
			SaveOnClose(false);
			base.OnPause();
		}

		async Task SaveOnClose(bool delayView)
		{
			// Saves an inserted intake unless the user is leaving for the medicine chooser, and
			// always saves when forced. A new intake closed without Save is not saved here.
			if ((intake.Inserted && !GoingToAddMedicines) || ForceSave)
			{
				ProgressDialog dialog = null;

				if (delayView)
				{
					dialog = new ProgressDialog(Context);
					dialog.SetMessage("Inname opslaan");
					dialog.Show();
				}

				// IsDeleted skips UpdateModel so a deleted intake is not saved again, but history
				// and alarms are still refreshed.
				if (IsDeleted || UpdateModel(ForceSave))
				{
					IntakeHistoryController.InvalidateFutureHistory();
					var update = IntakeHistoryController.UpdateHistory();
					if (delayView)
					{
						await update;
					}
					SetAlarm();
				}

				dialog?.Dismiss();
			}

			GoingToAddMedicines = false;
		}

		public void OnTimeSet(TimePicker view, int hourOfDay, int minute)
		{
			// One picked time applies to every day.
			txtTime.Text = $"{hourOfDay:00}:{minute:00}";
			int totalMinutes = hourOfDay * 60 + minute;
			MomentTimeHelper = new MomentTimeHelper(totalMinutes);

			InitTimeViews();
		}

		public void OnCheckedChanged(CompoundButton buttonView, bool isChecked)
		{
			try
			{
				var extraPropertyValues = new Dictionary<string, string>
				{
					{
						"is_checked", isChecked.ToString()
					}
				};
			}
			catch (Exception ex)
			{
				Helpers.CrashReporting.Instance.Report(Context, ex);
			}
		}

		/// <summary>
		/// Returns true only when it saved. allowEmpty lets a new intake with a null Id save with
		/// no field changes. An empty time text blocks the save entirely.
		/// </summary>
		bool UpdateModel(bool allowEmpty)
		{
			Logger.Log("TIME TEST: start update model");
			bool changed = intake.Id == null && allowEmpty;

			if (string.IsNullOrWhiteSpace(txtTime.Text))
			{
				// Not allowed
				return false;
			}

			// Compares the whole per-day array, so changing any single day counts as a change.
			if (!MomentTimeHelper.TimeOfDay.SequenceEqual(intake.TimeOfDay))
			{
				intake.TimeOfDay = MomentTimeHelper.TimeOfDay;
				changed = true;
			}

			if (intake.Name != txtTitle.Text)
			{
				intake.Name = txtTitle.Text;
				changed = true;
			}
			if (intake.Icon != _iconType)
			{
				intake.Icon = _iconType;
				changed = true;
			}
			if (intake.NotificationsEnabled != tgSetAlarm.Checked)
			{
				intake.NotificationsEnabled = tgSetAlarm.Checked;
				changed = true;
			}

			if (!changed)
				return false;

			intake.Save();
			// Tells the overview list to reload.
			IntakeOverviewFragment.DataSetChanged = true;

			// Stores the new Id so a recreated view loads this Moment instead of making another.
			if (!Arguments.ContainsKey("Id"))
				Arguments.PutString("Id", intake.Id);

			return true;
		}

		public void UpdateViews()
		{
			SetIcon();

			tgSetAlarm.Checked = intake.NotificationsEnabled;

			// Rebuilt from the stored times, so switch state and texts follow from HasConstantTime
			// in InitTimeViews.
			MomentTimeHelper = new MomentTimeHelper(intake.TimeOfDay, true);

			txtTitle.Text = intake.Name;
			txtAlternativeTimesExplanation.Text = string.Format(AppResources.EditIntakeAlternativeTimesExplanation, intake.Name);

			InitMedicines();
			InitTimeViews();
		}

		void SetIcon()
		{
			// The drawable is found by the icon's enum name in lower case.
			int res = Activity.Resources.GetIdentifier(intake.Icon.ToString().ToLower(), "drawable", Activity.PackageName);
			imgIcon.SetImageResource(res);
			_iconType = intake.Icon;
			Droid.Helpers.BitmapHelpers.FilterColorImageView(Context, imgIcon, Resource.Color.colorPrimary);
		}

		/// <summary>
		/// Used for the icon argument before the database is ready. It leaves _iconType unchanged,
		/// and UpdateViews later replaces both.
		/// </summary>
		void ShowIcon(IconType type)
		{
			imgIcon.SetImageResource(Droid.Helpers.BitmapHelpers.GetResourceDrawable(Context, type));
			Droid.Helpers.BitmapHelpers.FilterColorImageView(Context, imgIcon, Resource.Color.colorPrimary);
		}

		void InitMedicines()
		{
			// Loads the doses, then sorts the list in place.
			intake.LoadChild(MomentTable.Child.MomentDoses);
			_Medicines = intake.DosesOnMoment;
			_Medicines.Sort(new MomentDoses.MomentDosesComparer());

			// An existing adapter gets the new list and is told to refresh, so SetAdapter runs
			// once per view.
			if (_MedicinesLv.GetAdapter() != null)
			{
				var adapter = _MedicinesLv.GetAdapter() as FlexibleRecyclerViewAdapter<MomentDoses>;
				adapter._model = _Medicines;
				adapter.NotifyDataSetChanged();
				return;
			}

			SetAdapter(new FlexibleRecyclerViewAdapter<MomentDoses>(Activity, _Medicines));
		}

		void SetAlarm()
		{
			GeneralNotificationHelper.SetMedicineAlarms(RequireActivity(), AlarmScheduleReason.MomentChanged);
		}

		/// <summary>
		/// Asks for confirmation first. The background task deletes only an inserted intake. The
		/// continuation then dismisses the dialog and finishes the activity in every case, on the
		/// UI context.
		/// </summary>
		void DeleteIntakeMoment()
		{
			var builder = new Android.Support.V7.App.AlertDialog.Builder(Activity);
			builder.SetTitle(intake.Name);
			builder.SetMessage(GetString(Resource.String.DeleteIntakeAlert));
			builder.SetCancelable(true);
			builder.SetPositiveButton(Resource.String.delete, (a, b) =>
			{
				ProgressDialog dialog = new ProgressDialog(Context);
				dialog.SetMessage("Inname verwijderen");
				dialog.Show();

				Task.Run(async () =>
				{
					if (intake.Inserted)
					{
						intake.Delete();
						IsDeleted = true;
						IntakeHistoryController.InvalidateFutureHistory();
						await IntakeHistoryController.UpdateHistory();
						SetAlarm();
					}
				}).ContinueWith((t) =>
				{
					dialog.Dismiss();
					Activity.Finish();
				}, TaskScheduler.FromCurrentSynchronizationContext());
			});

			builder.SetNegativeButton(Activity.GetString(Resource.String.cancel), (a, b) =>
			{
				// no-op
			});

			builder.Create().Show();
		}
	}
}
