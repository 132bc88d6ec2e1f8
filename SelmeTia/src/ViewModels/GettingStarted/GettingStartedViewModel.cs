/*
 * Two-step onboarding list screen driven by a private state, first adding a medicine and then
 * creating an account. WillAppear stores the router, dialog handler, view delegate and data source
 * and renders the current state. Assigning ViewState re-renders at once, so WillAppear must run
 * before any state change. Finishing the add-medicine route moves to the account step, which
 * completes CompletionSource with the registration result or with "Completed" when skipped.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SelmeTia.Util;
using SelmeTia.ViewModels.AbstractViewModels;
using SelmeTia.ViewModels.Interfaces;
using SelmeTia.ViewModels.ViewModelItems;
using Size = System.Drawing.Size;

namespace SelmeTia.ViewModels.GettingStarted
{
    /// <summary>
    /// AddMedicine is the first member and so the default value of _viewState, which makes it the
    /// starting step.
    /// </summary>
    public enum GettingStartedViewState
    {
        AddMedicine,
        CreateAccount
    }

    public class GettingStartedViewModel : AbstractViewModel, IListViewModel
    {
        /// <summary>
        /// Assigned by the caller and used without null checks, so it must be set before any button
        /// is tapped.
        /// </summary>
        public TaskCompletionSource<string> CompletionSource;
        /// <summary>
        /// Marked non-null only to satisfy nullable analysis; the real value arrives in WillAppear.
        /// </summary>
        private IViewDelegate _viewDelegate = null!;
        private IListViewDataSource _dataSource = null!;
        private GettingStartedViewState _viewState;

        /// <summary>
        /// Has a setter only; every assignment redraws the list for the new state.
        /// </summary>
        private GettingStartedViewState ViewState
        {
            set
            {
                _viewState = value;
                ViewStateChanged();
            }
        }

        /// <summary>
        /// Filtering is off, and Filter below does nothing.
        /// </summary>
        bool IListViewModel.CanFilter => false;

        public void WillAppear(IListViewDataSource dataSource, IViewDelegate viewDelegate, IDialogHandler dialogHandler,
            IRouter router)
        {
            DialogHandler = dialogHandler;
            Router = router;
            _viewDelegate = viewDelegate;
            _dataSource = dataSource;
            // Renders whichever state is current, so a screen that reappears after the account
            // step shows that step again.
            ViewStateChanged();
        }

        private void ViewStateChanged()
        {
            switch (_viewState)
            {
                case GettingStartedViewState.AddMedicine:
                    SetupAddMedicineView();
                    return;
                case GettingStartedViewState.CreateAccount:
                    SetupCreateAccountView();
                    return;
                default:
                    // Reached only for a value outside the two members, such as a cast integer.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void SetupAddMedicineView()
        {
            AnalyticsLogger.LogView("onboarding_addmedicine");

            _viewDelegate.UpdateBackground("background_rising_sun");

            var viewModels = new List<ViewItem>
            {
                new ViewItem(ViewTypes.Spacer, new Spacer(0, 40)),
                new ViewItem(ViewTypes.Image,
                    new Image("baseline_alarm_black_48pt", SelmeTiaColor.White, new Size(0, 96))),
                new ViewItem(ViewTypes.Spacer, new Spacer(0, 40)),
                new ViewItem(ViewTypes.Text,
                    new Text(OnboardingResources.AddMedicineTitle, SelmeTiaTextStyle.Title(), null)),
                new ViewItem(ViewTypes.Text, new Text(OnboardingResources.AddMedicineExplanatoryText,
                    SelmeTiaTextStyle.BodyStyle(centered: true))),
                new ViewItem(ViewTypes.ButtonSecondary, new Button(
                    OnboardingResources.AddMedicineSetupButtonCaption,
                    () =>
                    {
                        AnalyticsLogger.LogButtonTap("add_medicine");
                        Router.OpenPath(PathOptions.AddMedicine)
                            .ContinueOnSameThread(t =>
                            {
                                // Task.IsCompleted is also true for faulted and canceled tasks, so
                                // any finished route moves on to the account step. The cancel
                                // branch runs only if the continuation sees an unfinished task.
                                if (t.IsCompleted)
                                    ViewState = GettingStartedViewState.CreateAccount;
                                else
                                    CompletionSource.TrySetCanceled();
                            });
                    }))
            };

            _dataSource.UpdateView(viewModels);
        }

        private void SetupCreateAccountView()
        {
            AnalyticsLogger.LogView("onboarding_createaccount");
            AnalyticsLogger.OnboardingPermissionMakeAccountView();

            _viewDelegate.UpdateBackground("background_gradient");

            var viewModels = new List<ViewItem>
            {
                new ViewItem(ViewTypes.Spacer, new Spacer(0, 40)),
                new ViewItem(ViewTypes.Image,
                    new Image("baseline_lock_black_48pt", SelmeTiaColor.White, new Size(0, 96))),
                new ViewItem(ViewTypes.Text, new Text(OnboardingResources.CreateAccountTitle, SelmeTiaTextStyle.HeaderStyle())),
                new ViewItem(ViewTypes.Text, new Text(OnboardingResources.CreateAccountExplanatoryText,
                    SelmeTiaTextStyle.BodyStyle(centered: true))),
                new ViewItem(ViewTypes.ButtonSecondary, new Button(
                    OnboardingResources.CreateAccountCreateButtonCaption,
                    () =>
                    {
                        AnalyticsLogger.OnboardingPermissionMakeAccountRegister();
                        AnalyticsLogger.LogButtonTap("register");

                        // Only a registration that ran to completion passes its result. A faulted
                        // or canceled one leaves CompletionSource pending, and the skip button can
                        // still finish it.
                        Router.OpenPath(PathOptions.AccountRegister)
                            .ContinueOnSameThread(t => { if (t.Status == TaskStatus.RanToCompletion) CompletionSource.TrySetResult(t.Result); })
                        ;
                    })),
                new ViewItem(ViewTypes.ButtonFlatInverted, 
                    new Button(OnboardingResources.CreateAccountSkipButtonCaption, () =>
                    {
                        AnalyticsLogger.OnboardingPermissionMakeAccountSkip();
                        AnalyticsLogger.LogButtonTap("skip");
                        // Skipping completes the flow with a fixed string instead of a
                        // registration result.
                        CompletionSource.TrySetResult("Completed");
                    }))
            };

            _dataSource.UpdateView(viewModels);
        }
 
        /// <summary>
        /// Nothing happens on dismissal; CompletionSource is completed only by the buttons.
        /// </summary>
        public override void DidDismiss(bool successFull = true)
        {
        }

        void IListViewModel.Filter(string filter)
        {
        }
    }
}
