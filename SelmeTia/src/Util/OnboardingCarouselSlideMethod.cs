/*
 * Auto or Manual slide advance; Automatic is an alias equal to Auto.
 */
namespace SelmeTia.Util
{
    public enum OnboardingCarouselSlideMethod
    {
        Auto,
        Manual,
        Automatic = Auto
    }
}
