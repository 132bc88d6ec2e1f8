namespace SelmeTia.Database.CloudSyncMigration.OldModels
{
    // The card types as the pre-0.31 database stored them; AzureMigration maps them by number.
    public enum DashboardCardType
    {
        /// <summary>
        /// No explicit values: Intake is 0 and each member counts up, so inserting or reordering
        /// shifts every stored number.
        /// </summary>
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
