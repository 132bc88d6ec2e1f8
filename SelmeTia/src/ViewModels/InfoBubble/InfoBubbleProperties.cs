/*
 * Kinds of info bubble. The last three names are aliases sharing the values of Medication,
 * DossierFeeling and PharmacyOrders.
 */
namespace SelmeTia.ViewModels.InfoBubble
{
    public enum InfoBubbleType
    {
        IntakesSchedule,
        Medication,
        DossierDiary,
        DossierFeeling,
        DossierPersonalInfo,
        PharmacyMessages,
        PharmacyOrders,
        MED_ADD = Medication,
        FeelingCheckin = DossierFeeling,
        Order = PharmacyOrders
    }
}
