/*
 * Lists the legacy timeline entry kinds, numbered from General as 0 in declaration order.
 */
namespace SelmeTia.Models.UserDB
{
    public enum LegacyTimeLineEntryType
    {
        General,
        Effect,
        Experience,
        VisitDoctor,
        VisitSpecialist,
        VisitDentist,
        VisitDietist,
        VisitPhysio,
        VisitOther,
        Hospitalization
    }
}
