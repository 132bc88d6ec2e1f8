/*
 * Defines the stored columns of a time-line entry, kept in the TimeLineEntry table and synced
 * through SynchedBase.
 */
using System;
using Newtonsoft.Json;
using SQLite;

namespace SelmeTia.Models.UserDB
{
	[JsonObject (Title = "TimeLineEntry")]
	public class TimeLineEntryTable : SynchedBase<TimeLineEntry,TimeLineEntryTable,TimeLineEntryTable.Child>
	{

		/// <summary>
		/// The table name is set in the static constructor, so it reaches the repository before any
		/// other static member of this type is used.
		/// </summary>
		static TimeLineEntryTable ()
		{
			TableName = "TimeLineEntry";
		}

		public enum Child
		{
            NEF_Attacks,
		}

		/// <summary>
		/// Nothing is loaded here, so LoadChildren does nothing for this type, including
		/// NEF_Attacks.
		/// </summary>
		protected override void LoadChild(Child child, bool selfIsSaved)
		{
		}

		public TimeLineEntryType Type {
			get;
			set;
		}

		public DateTime DateTime {
			get;
			set;
		}

		public int Feeling {
			get;
			set;
		}

		public string _tags {
			get;
			set;
		}

		public string typeData {
			get;
			set;
		}

		[Indexed]
		public string PKBGuid {
			get;
			set;
		}

		public LegacyTimeLineEntryType LegacyType {
			get;
			set;
		}

        public string _serializedMediaIds { get; set; }
    }
}
