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
        PharmacyOrders
    }
}
