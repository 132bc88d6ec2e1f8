namespace SelmeTia.Models.UserDB
{
    // The average delay, in seconds, with which an intake's medicines are filled in.
    public class IntakeWithDelay
    {
        public string IntakeId { get; set; }
        public int Diff { get; set; }

        /// <summary>
        /// Looks the intake up again on every read. Nothing is cached.
        /// </summary>
        public Intake Intake => Intake.Get(IntakeId);
    }
}
