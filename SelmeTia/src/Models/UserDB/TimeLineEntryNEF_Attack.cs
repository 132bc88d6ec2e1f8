/*
 * Models one seizure record of a timeline entry, split into a table class holding the stored
 * columns and a subclass that adds the parent link and derived display values. The subclass's Save
 * copies the parent's Id into TimeLineEntryId before saving, and LoadChild goes the other way,
 * fetching the parent by that Id. Labels come from GetTypeName, which picks a localized text from
 * the main type and its matching subtype. The Hours, Minutes and Duration properties split the
 * stored minute and second counts.
 */
using System;
using Newtonsoft.Json;
using SQLite;

namespace SelmeTia.Models.UserDB
{
    [JsonObject(Title ="TimeLineEntryNEF_Attack")]
    public class TimeLineEntryNEF_AttackTable : SynchedBase<TimeLineEntryNEF_Attack, TimeLineEntryNEF_AttackTable, TimeLineEntryNEF_AttackTable.Child>
    {
        /// <summary>
        /// Runs once before the type is first used and fixes the name of the table the seizure rows
        /// are stored in.
        /// </summary>
        static TimeLineEntryNEF_AttackTable()
        {
            TableName = "TimeLineEntryNEF_Attack";
        }

        /// <summary>
        /// The table class links no children; the subclass below overrides this to load the parent
        /// entry.
        /// </summary>
        protected override void LoadChild(Child child, bool selfIsSaved)
        {

        }

        public String TimeLineEntryId { get; set; }
        public NEF_Attack_MainType NEF_Attack_MainType { get; set; }
        public NEF_Attack_PartialType NEF_Attack_PartialType { get; set; }
        public NEF_Attack_GeneralType NEF_Attack_GeneralType { get; set; }
        public String NEF_Attack_CustomType { get; set; }
        public int NEF_Attack_Intensity { get; set; }
        public int NEF_Attack_TimeMinutes { get; set; }
        public bool NEF_Attack_Aborted { get; set; }
        public bool NEF_Attack_FeltIt { get; set; }
        public int NEF_Attack_DurationSeconds { get; set; }
        public String NEF_Attack_RecoveryPeriod { get; set; }
        public String NEF_Attack_Note { get; set; }

        public enum Child
        {
            TimeLineEntry
        }
    }

    public class TimeLineEntryNEF_Attack : TimeLineEntryNEF_AttackTable
    {

        /// <summary>
        /// When a parent object is attached, its Id overwrites TimeLineEntryId first, so a seizure
        /// linked by TimeLineEntry.LoadChild saves with the right parent key; without a parent
        /// object the existing TimeLineEntryId is kept.
        /// </summary>
        public override string Save()
        {
            if (TimeLineEntry != null)
            {
                TimeLineEntryId = TimeLineEntry.Id;
            }
            return base.Save();
        }

        /// <summary>
        /// Fetches the parent only when TimeLineEntryId is set; otherwise TimeLineEntry keeps its
        /// current value.
        /// </summary>
        protected override void LoadChild(Child child, bool selfIsSaved)
        {
            switch (child)
            {
                case Child.TimeLineEntry:
                    if (TimeLineEntryId != null)
                    {
                        TimeLineEntry = TimeLineEntry.Get(TimeLineEntryId);
                    }
                    break;
            }
        }

        public TimeLineEntry TimeLineEntry { get; set; }

        /// <summary>
        /// A new seizure starts as Custom with the not-filled-in text as its custom type and
        /// recovery period, so TypeName shows that text until a type is chosen.
        /// </summary>
        public TimeLineEntryNEF_Attack()
        {
            NEF_Attack_MainType = NEF_Attack_MainType.Custom;
            NEF_Attack_CustomType = SharedResources.AppResources.TimeLineEntryNEF_AttackNotFilledIn;
            NEF_Attack_RecoveryPeriod = SharedResources.AppResources.TimeLineEntryNEF_AttackNotFilledIn;
            NEF_Attack_TimeMinutes = 0;
        }

        [Ignore]
        public string TypeName
        {
            get
            {
                return GetTypeName(NEF_Attack_MainType, NEF_Attack_PartialType, NEF_Attack_GeneralType, NEF_Attack_CustomType);
            }
        }

        /// <summary>
        /// Picks a label from the main type and only the subtype that belongs to it, e.g. Partial
        /// with Complex gives the complex label whatever the general subtype is. A subtype not
        /// listed in its switch, or an unlisted main type, gives an empty string; Custom returns
        /// the custom text as is, which is null when that argument is left at its default.
        /// </summary>
        public static String GetTypeName(NEF_Attack_MainType NEF_Attack_MainType, NEF_Attack_PartialType NEF_Attack_PartialType, NEF_Attack_GeneralType NEF_Attack_GeneralType, String NEF_Attack_CustomType = null)
        {
            switch (NEF_Attack_MainType)
            {
                case NEF_Attack_MainType.Partial:
                    switch (NEF_Attack_PartialType)
                    {
                        case NEF_Attack_PartialType.Simple:
                            return SharedResources.AppResources.TimeLineEntryNEF_AttackSimple;
                        case NEF_Attack_PartialType.Complex:
                            return SharedResources.AppResources.TimeLineEntryNEF_AttackComplex;
                        case NEF_Attack_PartialType.BecameGeneral:
                            return SharedResources.AppResources.TimeLineEntryNEF_AttackBecameGeneral;
                    }
                    break;
                case NEF_Attack_MainType.General:
                    switch (NEF_Attack_GeneralType)
                    {
                        case NEF_Attack_GeneralType.Absence:
                            return SharedResources.AppResources.TimeLineEntryNEF_AttackAbsence;
                        case NEF_Attack_GeneralType.Myoclonisch:
                            return SharedResources.AppResources.TimeLineEntryNEF_AttackMyoclonic;
                        case NEF_Attack_GeneralType.Clonisch:
                            return SharedResources.AppResources.TimeLineEntryNEF_AttackClonic;
                        case NEF_Attack_GeneralType.Tonisch:
                            return SharedResources.AppResources.TimeLineEntryNEF_AttackTonic;
                        case NEF_Attack_GeneralType.Tonisch_clonisch:
                            return SharedResources.AppResources.TimeLineEntryNEF_AttackTonicClonic;
                        case NEF_Attack_GeneralType.AtoneOfValaanval:
                            return SharedResources.AppResources.TimeLineEntryNEF_AttackAtonic;

                    }
                    break;
                case NEF_Attack_MainType.Custom:
                    return NEF_Attack_CustomType;
            }
            return "";
        }


        /// <summary>
        /// Splits the stored minute count into whole hours and remaining minutes, e.g. 135 gives
        /// Hours 2 and Minutes 15.
        /// </summary>
        public int Hours
        {
            get 
            {  
                return (int)Math.Floor((double)NEF_Attack_TimeMinutes / 60);
            }
        }

        public int Minutes
        {
            get
            {
                return (int)Math.Floor((double)(NEF_Attack_TimeMinutes % 60));
            }
        }

        /// <summary>
        /// Same split for the duration in seconds, e.g. 125 gives DurationMinutes 2 and
        /// DurationSeconds 5.
        /// </summary>
        public int DurationMinutes
        {
            get
            {
                return (int)Math.Floor((double)NEF_Attack_DurationSeconds / 60);
            }
        }

        public int DurationSeconds
        {
            get
            {
                return (int)Math.Floor((double)(NEF_Attack_DurationSeconds % 60));
            }
        }
    }
}
