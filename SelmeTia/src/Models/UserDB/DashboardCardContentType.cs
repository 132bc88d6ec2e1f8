/*
 * Layouts a dashboard card's content can take, from text and images to web views; TitleAndText is
 * 0.
 */
namespace SelmeTia.Models.UserDB
{
    public enum DashboardCardContentType
    {
        TitleAndText,
        Image,
        Medicine,
        ActionableContent,
        ActionableContentCounter,
        TitleAndTextWithImageTop,
        TitleAndTextWithImageBottom,
        HeaderNotification,
        HeaderRetention,
        Webview,
        Youtube
    }
}
