/*
 * One retention message: its key, texts and buttons, when it shows after its trigger, whether it
 * also raises a notification, and which requirement it carries.
 */
using SelmeTia.Controllers.Dashboard;

namespace SelmeTia.Models.Helpers
{
    public class RetentionMessage
    {
        public string Icon { get; set; }
        public DashboardRetentionCardObjectId Key { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public RetentionButton[] Buttons { get; set; }

        // The message is shown this long after the moment it is triggered
        public int DaysDelay { get; set; }
        public int HoursDelay { get; set; }
        public int MinutesDelay { get; set; }

        public bool HasNotification { get; set; }
        public RetentionMessageRequirement Requirement { get; set; }
    }
}
