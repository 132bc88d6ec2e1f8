/*
 * Actions tied to retention messages: tour toggles, onboarding answers and two feature tours;
 * EnableTour is 0.
 */
namespace SelmeTia.Models.Helpers
{
    public enum RetentionActionEnum
    {
        EnableTour,
        DisableTour,
        SuccessfulOnboardingReaction,
        UnsuccessfulOnboardingReaction,
        OnboardingReactionSatisfied,
        OnboardingReactionNotSatisfied,
        ShowAppHistoryWeekScheduleTour,
        ShowAppPharmacyTour
    }
}
