namespace SelmeTia.Models.UserDB
{
    // A row of HistoryStats: how well one medicine was taken.
    public class MedicineTakenInfo
    {
        public string Name { get; set; }
        public double Percentage { get; set; }
    }
}
