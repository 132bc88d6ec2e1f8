/*
 * Stores a media attachment for a timeline entry: its entry Id, media type, title and file name.
 * LoadChild fetches the parent TimeLineEntry only when TimeLineEntryId is set, and GetAllPhotos
 * keeps only the rows of type Image.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite;

namespace SelmeTia.Models.UserDB
{
    public class TimeLineEntryMedia : SynchedBase<TimeLineEntryMedia, TimeLineEntryMedia, TimeLineEntryMedia.Child>
    {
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

        /// <summary>
        /// JsonIgnore keeps the loaded parent object out of JSON output; the link travels as
        /// TimeLineEntryId.
        /// </summary>
        [JsonIgnore]
        public TimeLineEntry TimeLineEntry { get; set; }

        public String TimeLineEntryId { get; set; }
        public TimeLineEntryMediaType TimeLineEntryMediaType { get; set; }
        public String Title { get; set; }
        public String FileName { get; set; }

        public static List<TimeLineEntryMedia> GetAllPhotos()
        {
            return Where(m => m.TimeLineEntryMediaType == TimeLineEntryMediaType.Image);
        }

        public enum Child
        {
            TimeLineEntry
        }
    }
}
