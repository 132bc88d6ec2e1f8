/*
 * Whether a stock warning uses StockNotificationDays, StockNotificationAmount, or neither (None).
 */
namespace SelmeTia.Models.Intakes
{
    public enum StockNotificationType
    {
        None,
        Days,
        Amount
    }
}
