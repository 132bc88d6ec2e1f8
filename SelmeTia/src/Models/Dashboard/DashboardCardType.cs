/*
 * Kinds of dashboard card, listed in the same order as
 * CloudSyncMigration.OldModels.DashboardCardType, so each number names the same kind.
 */
namespace SelmeTia.Models.Dashboard
{
    public enum DashboardCardType
    {
        Intake,
        AllFilledInStatus,
        FilledInStatus,
        Stock,
        OrderStatus,
        Retention,
        GettingStarted,
        Warning,
        Insights,
        Pharmacy,
        Changelog,
        Information,
        Rate,
        ThirdPartyPush,
        SelmetiaPush,
        FeatureHighlight,
        Medicine,
        SimpleMessage
    }
}
