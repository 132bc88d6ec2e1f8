using Newtonsoft.Json;
using SelmeTia.Models.UserDB.Schedule;

namespace SelmeTia.ViewModels
{
    /// <summary>
    ///     One moment in the list where the user picks the moments of a medicine.
    /// </summary>
    public class SelectMomentIntakeModel
    {
        public string MomentId { get; set; }
        public string Name { get; set; }
        public string ImageName { get; set; }
        public int MinuteOfDay { get; set; }
        public string TimeString { get; set; }
        public bool Checked { get; set; }
        public string AmountOfMedicines { get; set; }

        /// <summary>
        /// Not serialized. Each read looks the moment up again from MomentId, so only the id is
        /// stored.
        /// </summary>
        [JsonIgnore]
        public Moment Moment => Moment.Get(MomentId);

        public void ToggleChecked()
        {
            Checked = !Checked;
        }
    }
}
