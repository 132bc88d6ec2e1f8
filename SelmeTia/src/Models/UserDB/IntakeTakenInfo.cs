namespace SelmeTia.Models.UserDB
{
    // A row of HistoryStats: how well the medicines of one intake were taken.
    public class IntakeTakenInfo
    {
        public string IntakeId { get; set; }
        public int Taken { get; set; }
        public int Total { get; set; }
        public double Percentage { get; set; }

        /// <summary>
        /// Looks the intake up again on every read. Nothing is cached.
        /// </summary>
        public Intake Intake => Intake.Get(IntakeId);
    }
}
