/*
 * Defines the stored dashboard card row and the DashboardCard behaviour built on it.
 * DashboardCardTable holds indexed columns for ordering and filtering, plus JSON strings for
 * buttons and content. DashboardCard deserializes those strings into lists on first access, lets
 * callers edit them in memory, and writes them back in Save through SerializeChildsIfNeeded.
 * Background methods adjust content flags and then hand the card to DashboardController for an
 * update. The timestamp helpers format Timestamp relative to the local current time, and
 * GetBaseOrderPriority maps card types to a priority group.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SelmeTia.Controllers.Dashboard;
using SelmeTia.Models.Dashboard;
using SelmeTia.Models.UserDB.Dashboard;
using Newtonsoft.Json;
using SQLite;
using static SelmeTia.Models.UserDB.DashboardCard;
using static SelmeTia.Models.UserDB.DashboardCardContent;
using System.Linq;
using SelmeTia.ViewModels;

namespace SelmeTia.Models.UserDB
{
	[JsonObject(Title = "DashboardCard")]
	public class DashboardCardTable : SynchedBase<DashboardCard, DashboardCardTable, DashboardCardTable.Child>
	{
		static DashboardCardTable ()
		{
			TableName = "DashboardCard";
		}

		public enum Child { }

		protected override void LoadChild(Child child, bool selfIsSaved)
		{}

		//Properties
		[Indexed]
		public long Position { get; set; }
		public string Title { get; set; }
		public string Origin { get; set; }
		public string Icon { get; set; }
		public bool Seen { get; set; }
		[Indexed]
		public DashboardCardType CardType{ get; set; }
		public string _serializedButtons { get; set; }
		public string _serializedContent { get; set; }
		[Indexed]
		public DateTime? ShowAt { get; set; }
		[Indexed]
		public DateTime Timestamp { get; set; }
		[Indexed]
		public string ObjectGuid { get; set; }
		private DateTime? _relevantUntil;
		[Indexed]
		public DateTime RelevantUntil
		{
			// With no explicit value, relevance ends at the card's own Timestamp.
			get => _relevantUntil ?? Timestamp;
			set => _relevantUntil = value;
		}
		public bool ButtonsHidden { get; set; }
	}

	public class DashboardCard : DashboardCardTable
	{
		private ActionableIntakeHeader _actionableIntakeHeader;
		[Ignore]
		public ActionableIntakeHeader ActionableIntakeHeader {
			get {
				// Built lazily only for intake cards holding medicine content; until then the
				// getter returns null and rechecks on each call.
				if (_actionableIntakeHeader == null && CardType == DashboardCardType.Intake) {
					if (Content.Exists(c => c.ContentType == DashboardCardContentType.Medicine))
						_actionableIntakeHeader = new ActionableIntakeHeader(this);
				}
				return _actionableIntakeHeader;
			}
		}

		public void ToggleContentHidden()
		{
			// Runs on a worker task. If any content is hidden, medicine items are shown again, and
			// buttons stay hidden unless some item has a medicine with an intake history product
			// whose state is neither Taken nor NotTaken. Otherwise all medicine items and the
			// buttons are hidden. Either way the controller is told to update the card.
			Task.Factory.StartNew(() =>
			{
				if (Content.Any(c => c.Hidden))
				{
					foreach (var content in Content)
						if (content.ContentType == DashboardCardContentType.Medicine)
							content.Hidden = false;
					ButtonsHidden = Content.All(c => c.Medicine == null || c.Medicine.IntakeHistoryProduct == null || c.Medicine.TakenState == DashboardCardContentMedicine.MedicineTakenState.Taken || c.Medicine.TakenState == DashboardCardContentMedicine.MedicineTakenState.NotTaken);
					DashboardController.Instance.UpdateCard(this);
				}
				else
				{
					foreach (var content in Content)
						if (content.ContentType == DashboardCardContentType.Medicine)
							content.Hidden = true;
					ButtonsHidden = true;
					DashboardController.Instance.UpdateCard(this);
				}
			}, TaskCreationOptions.PreferFairness);
		}

		public void CheckCompletedActions()
		{
			Task.Factory.StartNew(() =>
			{

				// Cards without any completion requirement are left alone.
				if (!Content.Any(c => c.CompletedRequirement != null))
					return;

				//Count how many marked as completed
				int completedCount = 0;
				//Whenever one of the task stats changes this option will be triggered
				bool somethingChanged = false;
				//First uncompleted task will have this to true
				bool cardActive = true;
				//Already found an uncompleted task
				bool foundUncompleted = false;

				foreach (var content in Content)
				{
					if (content.ContentType == DashboardCardContentType.ActionableContent)
					{
						// Unhiding alone does not mark the card as changed.
						content.Hidden = false;

						//Also check active requirement
						if (cardActive && !content.Active || !cardActive && content.Active)
						{
							content.Active = cardActive;
							somethingChanged = true;
						}

						// A step counts as completed when its requirement event has been
						// triggered.
						var completed = content.CompletedRequirement != null && SelmeTiaEvent.HasTriggeredEvent(content.CompletedRequirement);
						if (completed)
							completedCount++;
						else
							foundUncompleted = true;

						//Active task is first uncompleted
						cardActive = completed && !foundUncompleted;

						//Set whether task completed option changed
						if (content.Completed != completed)
						{
							content.Completed = completed;
							somethingChanged = true;
						}
					}
				}

				// Only when a flag changed: counter items get their text refilled with the
				// completed and total counts (1 and 3 in the trace above), and a fully completed
				// card goes to GenerateOnboardingFinishedCard instead of a plain update.
				if (somethingChanged)
				{
					var countContents = Content.Where(c => c.ContentType == DashboardCardContentType.ActionableContentCounter);
					int totalCount = Content.Count(c => c.ContentType == DashboardCardContentType.ActionableContent);
					foreach (var countContent in countContents)
						countContent.Text = string.Format(DashboardResources.ActionableContentCountStepsCompleted, completedCount, totalCount);

					if (completedCount == totalCount)
						DashboardCardFactory.GenerateOnboardingFinishedCard(this);
					else
						DashboardController.Instance.UpdateCard(this);
				}

			}, TaskCreationOptions.PreferFairness);
		}

		/// <summary>
		/// Day-level label in local time: today, yesterday, a capitalized weekday for the last
		/// seven days, else the date. E.g. a card from three days ago shows its weekday name with
		/// an upper-case first letter.
		/// </summary>
		public string GetLocalisedTimestampDay() {
			// Need to convert it to local time.
			var dateTime = Timestamp.ToLocalTime();

			if (dateTime.Date == DateTime.Today) {
				return TimeResources.Today;
			}
			else if (dateTime.Date == DateTime.Today.AddDays(-1)) {
				return TimeResources.Yesterday;
			}
			// If it's this week, print the day of the week.
			else if ((DateTime.Today - dateTime.Date).TotalDays < 7) {

				// Get the day of the week and captitalize it.
				var day = dateTime.ToString("dddd");
				day = day.FirstCharacter().Value.ToString().ToUpper() + day.Substring(1);
				return day;
			}

			// Otherwise return the date.
			return dateTime.ToString(TimeResources.DateFormat);
		}

		public string GetLocalisedTimestamp() {
			// Need to convert it to local time.
			var dateTime = Timestamp.ToLocalTime();

			// Get the difference between the card's creation and the current time.
			var timeDifference = DateTime.Now - dateTime;

			// A negative difference means the timestamp is in the future. E.g. 10.5 minutes ahead
			// gives -10.5, which floors to -11 and is shown as 11 minutes; 1.6 hours ahead rounds
			// to 2 hours. Beyond about 3.1 hours it falls to today, tomorrow, or a weekday within
			// the next week, and otherwise to the full date and time at the end.
			if (timeDifference.TotalSeconds < 0)
			{
				if (timeDifference.TotalMinutes > -3) {
					return TimeResources.InAMoment;
				}
				else if (timeDifference.TotalMinutes > -59.8) {
					return TimeResources.InXMinutes.Fill(-Math.Floor(timeDifference.TotalMinutes));
				}

				// Otherwise, check if it is about an hour or less. But lean towards a full hour.
				else if (timeDifference.TotalHours > -3.1) {
					return TimeResources.InXHours.Fill(-Math.Round(timeDifference.TotalHours));
				}

				// If it was today at least, print today. Otherwise print the date and time.
				if (dateTime.Date == DateTime.Today) {
					//show time today
					return TimeResources.TodayAtX.Fill(dateTime.ToString(TimeResources.TimeFormat));
				}
				else if (dateTime.Date == DateTime.Today.AddDays(1)) {
					//show time tomorrow
					return TimeResources.TomorrowAtX.Fill(dateTime.ToString(TimeResources.TimeFormat));
				}
				// If it's this week, print the day of the week.
				else if ((DateTime.Today - dateTime.Date).TotalDays > -7)
				{
					return TimeResources.NextDayXAtX.Fill(dateTime.ToString("dddd"), dateTime.ToString(TimeResources.TimeFormat));
				}
			}
			else
			{
				// If it's been a couple minutes, just say a couple minutes.
				if (timeDifference.TotalMinutes < 3) {
					return TimeResources.JustNow;
				}
				else if (timeDifference.TotalMinutes < 60) {
					return TimeResources.XMinutesAgo.Fill(Math.Floor(timeDifference.TotalMinutes));
				}
				else if (timeDifference.TotalHours < 3.1) {
					return TimeResources.XHoursAgo.Fill(Math.Floor(timeDifference.TotalHours));
				}

				// If it was today at least, print today. Otherwise print the date and time.
				if (dateTime.Date == DateTime.Today) {
					//show time today
					return TimeResources.TodayAtX.Fill(dateTime.ToString(TimeResources.TimeFormat));
				}
				else if (dateTime.Date == DateTime.Today.AddDays(-1)) {
					//show time yesterday
					return TimeResources.YesterdayAtX.Fill(dateTime.ToString(TimeResources.TimeFormat));
				}
				// If it's this week, print the day of the week.
				else if ((DateTime.Today - dateTime.Date).TotalDays < 7) {
					var day = dateTime.ToString("dddd");
					day = day.FirstCharacter().Value.ToString().ToUpper() + day.Substring(1);
					return TimeResources.DayXAtX.Fill(day, dateTime.ToString(TimeResources.TimeFormat));
				}
			}

			// Otherwise return the date and time, like before.
			return dateTime.ToString(TimeResources.DateTimeFormat);
		}

		//LISTS
		private List<DashboardCardButton> _buttons;
		public List<DashboardCardButton> Buttons
		{
			get
			{
				// Deserialized once and then cached, so in-memory edits through Add and AddRange
				// are kept until SerializeChildsIfNeeded writes them back to the column.
				if (_buttons == null)
					_buttons = _serializedButtons == null ? new List<DashboardCardButton>() : JsonConvert.DeserializeObject<List<DashboardCardButton>>(_serializedButtons);
				return _buttons;
			}
		}
		private List<DashboardCardContent> _content;
		public List<DashboardCardContent> Content
		{
			get
			{
				if (_content == null)
					_content = _serializedContent == null ? new List<DashboardCardContent>() : JsonConvert.DeserializeObject<List<DashboardCardContent>>(_serializedContent);
				return _content;
			}
		}
		private string _contentKey;
		public string ContentKey
		{
			get
			{
				// Built once from the content list: "_" followed by each item's numeric content
				// type, or "H" for a hidden one; e.g. visible types 2 and 5 then a hidden item
				// give "_25H". Only SerializeChildsIfNeeded clears it, so flag changes show up
				// after the next Save.
				if (_contentKey == null)
				{
					_contentKey = "_";
					foreach (var item in Content)
					{
						if (item.Hidden == false)
							_contentKey += ((int)item.ContentType).ToString();
						else
							_contentKey += "H";
					}
				}
				return _contentKey;
			}
		}

		//Methods
		public void SetSeen(bool seen = true)
		{
			Seen = seen;
			try
			{
				// Calls the inherited Save and skips this class's override, so the content and
				// button lists are not re-serialized here; an InvalidOperationException is logged
				// rather than thrown.
				base.Save();
			}catch (InvalidOperationException e) { Logger.Log(e); }
		}

		public void SerializeChildsIfNeeded()
		{
			// Clears the cached ContentKey so it is rebuilt from the current content. Lists never
			// read stay unloaded, and their columns are left as they are.
			_contentKey = null;
			if (_buttons != null)
				_serializedButtons = JsonConvert.SerializeObject(_buttons);
			if (_content != null)
				_serializedContent = JsonConvert.SerializeObject(_content);
		}

		public override string Save()
		{
			// Lists must be written to their JSON columns before the row is stored.
			SerializeChildsIfNeeded();
			return base.Save();
		}

		public void RemoveFromDashboard()
		{
			DashboardController.Instance.DeleteCard(this);
		}

		/// <summary>
		/// Returns the card so content additions can be chained.
		/// </summary>
		public DashboardCard Add(DashboardCardContent contentItem)
		{
			Content.Add(contentItem);
			return this;
		}

		public void AddRange(IEnumerable<DashboardCardContent> content)
		{
			Content.AddRange(content);
		}

		public void Add(DashboardCardButton button)
		{
			Buttons.Add(button);
		}

		public void AddRange(IEnumerable<DashboardCardButton> buttons)
		{
			Buttons.AddRange(buttons);
		}

		/// <summary>
		/// Declaration order fixes the underlying values: Default 0, D 1, E 2, F 3, B 4, C 5, A 6,
		/// G 7.
		/// </summary>
		enum BaseOrderGroup
		{
			Default,
			D,
			E,
			F,
			B,
			C,
			A,
			G
		}

		/// <summary>
		/// Returns the underlying value of the card type's group; e.g. Intake maps to A and gives
		/// 6, Warning gives 7, and any type not listed gives 0.
		/// </summary>
		public int GetBaseOrderPriority()
		{
			switch (this.CardType) {
				case DashboardCardType.Insights:
				case DashboardCardType.Pharmacy:
				case DashboardCardType.Changelog:
				case DashboardCardType.Information:
					return (int)BaseOrderGroup.D;
				case DashboardCardType.Rate:
					return (int)BaseOrderGroup.E;
				case DashboardCardType.ThirdPartyPush:
				case DashboardCardType.SelmetiaPush:
					return (int)BaseOrderGroup.F;
				case DashboardCardType.FeatureHighlight:
					return (int)BaseOrderGroup.B;
				case DashboardCardType.OrderStatus:
				case DashboardCardType.Stock:
					return (int)BaseOrderGroup.C;
				case DashboardCardType.Intake:
				case DashboardCardType.AllFilledInStatus:
					return (int)BaseOrderGroup.A;
				case DashboardCardType.GettingStarted:
				case DashboardCardType.Warning:
					return (int)BaseOrderGroup.G;
			}
			return (int)BaseOrderGroup.Default;
		}
	}
}
