namespace SelmeTia.Models.UserDB
{
    // An IntakeDelayInfo row with the intake it belongs to.
    public class IntakeIntakeDelayInfo : IntakeDelayInfo
    {
        /// <summary>
        /// Ties the delay row to an Intake through that intake's Id.
        /// </summary>
        public string IntakeId { get; set; }
    }
}
