/*
 * Wraps an intake for display in the moments list, copying its icon type and name next to the
 * intake itself.
 */
using SelmeTia.Models.Intakes;
using SelmeTia.Models.UserDB;

namespace SelmeTia.ViewModels.MedicationDetail
{
	public class Moment
    {
        public IconType IconType { get; private set; }
        public string Title { get; private set; }
        public Intake Intake { get; private set; }

        public static Moment ForIntake(Intake intake)
        {
            return new Moment()
            {
                Intake = intake,
                IconType = intake.IconType,
                Title = intake.Name
            };
        }
    }
}
