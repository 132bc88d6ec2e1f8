/*
 * Keeps snoozed notifications as JSON text and works out which are still due.
 * GetAllValidSnoozedNotifications walks every stored snooze, deletes those whose moment or intake
 * history is gone, finished or past, and returns the rest. HasSnoozeForHistoryMoment finds a
 * snooze for one history moment and deletes it once all medicine is filled in. Both read the
 * notification through a property that deserializes it anew on each access.
 */
using System;
using System.Collections.Generic;
using SelmeTia.Database;
using SelmeTia.Models.Helpers;
using SelmeTia.Models.UserDB.Schedule;
using Newtonsoft.Json;
using SQLite;

namespace SelmeTia.Models.UserDB
{
    public class SnoozedNotification : Base<SnoozedNotification>
    {

        public SnoozedNotification()
            {}

        #region Functions

        public static List<Notification> GetAllValidSnoozedNotifications()
        {
            var allValidSnoozes = new List<Notification>();
            foreach (var snoozedNotification in SnoozedNotification.GetAll())
            {
                // Moment snoozes with a Location are judged by their history moment rather than by
                // date, so a past date alone does not remove them; every other snooze is removed
                // once its date has passed.
                if (snoozedNotification.Notification.Location != null && snoozedNotification.Notification.Type == NotificationType.Moment)
                {
                    var moment = Moment.Get(snoozedNotification.Notification.ObjectGuid);
                    // The history moment is looked up for OriginalDate when it is set, otherwise
                    // for Date.
                    var historyMoment = moment?.GetHistoryMomentForMoment(snoozedNotification.Notification.OriginalDate ?? snoozedNotification.Notification.Date);
                    if (historyMoment == null || historyMoment.AllMedicineFilledIn)
                    {
                        snoozedNotification.Delete();
                        continue;
                    }
                } else if(snoozedNotification.Notification.Date < DateTime.Now)
                {
                    snoozedNotification.Delete();
                    continue;
                }

                // A snooze whose moment or history moment is not found is neither returned nor
                // deleted, while one whose lookup throws InvalidOperationException is deleted.
                Moment m = null;
                try
                {
                    m = Moment.Get(snoozedNotification.Notification.ObjectGuid);
                }
                catch (InvalidOperationException)
                {
                    snoozedNotification.Delete();
                    continue;
                }

                if (m != null)
                {
                    var historyMoment = m?.GetHistoryMomentForMoment(snoozedNotification.Notification.OriginalDate ?? snoozedNotification.Notification.Date);
                    if (historyMoment != null)
                    {
                        // When AllMedicineTaken(true) holds, the snooze is deleted instead of
                        // returned.
                        if (historyMoment.AllMedicineTaken(true))
                        {
                            snoozedNotification.Delete();
                            continue;
                        }

                        allValidSnoozes.Add(snoozedNotification.Notification);
                    }
                }
            }

            return allValidSnoozes;
        }

        public static bool HasSnoozeForHistoryMoment(IntakeHistoryMoment historyMoment)
        {
            foreach (var snoozedNotification in SnoozedNotification.GetAll())
            {
                if (snoozedNotification.Notification.Type == NotificationType.Moment)
                {
                    var moment = Moment.Get(snoozedNotification.Notification.ObjectGuid);
                    var historyMomentForSnoozed = moment?.GetHistoryMomentForMoment(snoozedNotification.Notification.OriginalDate ?? snoozedNotification.Notification.Date);
                    // Snoozes are matched by history moment Id, and only moment-type snoozes are
                    // checked. The method returns true on the first match, even when it deletes
                    // that snooze because all medicine is filled in.
                    if (historyMomentForSnoozed != null && historyMomentForSnoozed.Id == historyMoment.Id)
                    {
                        if (historyMoment.AllMedicineFilledIn)
                        {
                            snoozedNotification.Delete();
                        }

                        return true;
                    }
                }
            }
            
            return false;
        }

        #endregion
        #region Notification

        [Ignore]
        public Notification Notification
        {
            get {
                // A null backing string is replaced with the serialized null value, so
                // deserialization returns null instead of failing.
                if (_serializedNotification == null)
                {
                    Notification = default(Notification);
                }

                Notification result;
                try
                {
                    result = JsonConvert.DeserializeObject<Notification>(_serializedNotification);
                }
                catch (Exception ex)
                {
                    Logger.Log(ex);
                    Notification = default(Notification);
                    return default(Notification);
                }

                return result;
            }
            set { _serializedNotification = JsonConvert.SerializeObject(value); }
        }

        public string _serializedNotification { get; set; }

        #endregion
    }
}
