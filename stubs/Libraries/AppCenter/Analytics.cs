// Stands in for Microsoft.AppCenter.Analytics (the Microsoft.AppCenter.Analytics package). The app only imports
// the namespace; this class is what makes it exist.
namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
    }
}
