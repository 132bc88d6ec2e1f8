/*
 * Runs a multi-step sign-in and registration flow as a state machine. Each assignment to ViewState
 * logs analytics, builds a fresh list of ViewItems for that step and pushes it to DataSource; user
 * actions or replies from the authentication service then assign the next state. New accounts go
 * from email verification through phone number and one-time code to password creation, while
 * existing accounts go through an overwrite confirmation, password login and a code check, then a
 * backup pull driven by database sync callbacks. Email, phone number and password are kept in
 * fields between steps, and two timers are paused by WillDisappear and resumed by WillAppear.
 * Reaching Completed calls DidDismiss, which settles CompletionSource and closes the view.
 */
using Autofac;
using SelmeTia.Api;
using SelmeTia.Controllers;
using SelmeTia.Database;
using SelmeTia.DI;
using SelmeTia.Models.UserDB;
using SelmeTia.Services;
using SelmeTia.Services.Account;
using SelmeTia.Util;
using SelmeTia.Utils;
using SelmeTia.ViewModels.AbstractViewModels;
using SelmeTia.ViewModels.Interfaces;
using SelmeTia.ViewModels.ViewModelItems;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SelmeTia.ViewModels.Authentication
{
    /// <summary>
    /// Implements the sync listener interface so that, during PullBackup, database sync progress
    /// and completion drive the progress bar and the final transition.
    /// </summary>
    public class ViewModel : AbstractListViewModel, IAuthenticationViewModel, IDatabaseSyncingUpdateListener
    {
        #region Properties

        /// <summary>
        /// Starts as NotSet so the first WillAppear picks the entry state; DismissViewModel puts it
        /// back to NotSet.
        /// </summary>
        private ViewState _viewState = ViewState.NotSet;
        /// <summary>
        /// Set by the caller before the view is shown; DismissViewModel sets an empty-string result
        /// on success and cancels it otherwise.
        /// </summary>
        public TaskCompletionSource<string> CompletionSource;
        private const int MinimumPasswordLength = 8;
        /// <summary>
        /// Single polling timer for email verification; a non-null value means a poll loop already
        /// exists, which PollEmailVerification uses to avoid starting a second one.
        /// </summary>
        private System.Timers.Timer _emailVerificationTimer;
        /// <summary>
        /// Set by WillDisappear so that a poll already in flight discards its result instead of
        /// rescheduling or changing state; cleared again in WillAppear.
        /// </summary>
        private bool _shouldPauseEmailVerification;
        /// <summary>
        /// Shared by the email and the code resend cooldowns, so only the most recently started
        /// cooldown is stopped and restarted around disappearance.
        /// </summary>
        private System.Timers.Timer _disabledButtonTimer;
        /// <summary>
        /// Records that WillDisappear stopped a running cooldown, so WillAppear knows to restart
        /// it.
        /// </summary>
        private bool _shouldResetDisabledButtonTimer;

        /// <summary>
        /// Supplied only through the five-argument WillAppear overload and cleared on
        /// WillDisappear; while it is null, codes must be typed by hand.
        /// </summary>
        private IOtpReceiver _otpReceiver;

        /// <summary>
        /// These three values carry user input between steps: later screens and service calls read
        /// them rather than the form fields.
        /// </summary>
        private string _phoneNumber;
        private string _email;
        private string _password;
        
        private readonly IAuthenticationService _authenticationService;

        /// <summary>
        /// The identifiers serve as keys for DataSource.GetStringValue and as the ids
        /// UpdateViewItem uses to replace a single item in place.
        /// </summary>
        public const string EmailIdentifier = "email";
        public const string PhoneNumberIdentifier = "phoneNumber";
        public const string OtpIdentifier = "otp";
        public const string OtpResendButtonIdentifier = "resendOtp";
        public const string EmailResendButtonIdentifier = "resendEmail";
        public const string PasswordIdentifier = "password";
        public const string OverwriteIdentifier = "overwriteSelmeTia";
        public const string NewPasswordIdentifier = "newPassword";
        public const string RepeatPasswordIdentifier = "repeatPassword";

        /// <summary>
        /// Register-only entry screen used when Type is New; its continue button passes
        /// registerOnly true, so an email that is already taken shows the EmailInUse dialog instead
        /// of moving to the existing-account path.
        /// </summary>
        private List<ViewItem> SetupInitialRegisterScreen()
        {
            var viewItems = new List<ViewItem> { CreateRelativeSpacer() };
            viewItems.AddRange(CreateHeaderViewItem(AuthenticationResources.RegisterTitle));
            viewItems.AddRange(new[]
            {
                CreateBodyViewItem(AuthenticationResources.LoginOrRegisterBodyText),
                new ViewItem(ViewTypes.InputFieldWithIcon, new InputFieldWithIcon(
                    emptyText: string.Empty,
                    initialText: string.Empty,
                    icon: "baseline_mail_black_24",
                    inputFieldType: InputFieldType.Email,
                    placeholder: AuthenticationResources.LoginOrRegisterEmailFormFieldPlaceholder,
                    style: SelmeTiaTextStyle.InputFieldStyle()),
                    id: EmailIdentifier),
                CreateRelativeSpacer(),
                CreateButtonBar(positive: new Button(AuthenticationResources.LoginOrRegisterContinueButtonCaption,
                    tapAction: () =>
                    {
                        AnalyticsLoggerDelegate.LogEvent?.Invoke("register_or_login_next");
                        VerifyEmail(DataSource.GetStringValue(EmailIdentifier), true);
                    }))
            });
            return viewItems;
        }

        private void SetupValidateEmailViewState(string email)
        {
            // The poll and the cooldown start before rendering; the resend bar is built disabled
            // and the cooldown re-enables it after 10 seconds.
            AnalyticsLoggerDelegate.LogEvent?.Invoke("email_verification_view");
            PollEmailVerification();
            SetResendEmailTimer();

            var viewItems = CreatePageView(
                title: AuthenticationResources.VerifyEmailTitle,
                body: string.Format(AuthenticationResources.VerifyEmailBodyText, email));
            viewItems.Add(CreateEmailResendButton(false));
            DataSource.UpdateView(viewItems);
        }

        /// <summary>
        /// Builds the bar holding Back and Send Again; it carries EmailResendButtonIdentifier so
        /// enabling or disabling it replaces only this item.
        /// </summary>
        private ViewItem CreateEmailResendButton(bool enabledButton = true)
        {
            return new ViewItem(ViewTypes.ViewBar, new VerticalBar(new[]
            {
                new ViewItem(ViewTypes.ButtonTertiaryInverted, new Button(AuthenticationResources.BackButton, () =>
                {
                    // Returning to LoginOrRegister re-renders the entry screen for the current
                    // Type.
                    ViewState = ViewState.LoginOrRegister;
                }), null),
                new ViewItem(ViewTypes.ButtonSecondary, new Button(AuthenticationResources.VerifyEmailSendAgainButtonCaption, () =>
                {
                    AnalyticsLoggerDelegate.LogEvent?.Invoke("email_verification_send_again");
                    // Resends for the stored email without registerOnly; the bar is then rebuilt
                    // disabled and a new 10-second cooldown begins.
                    VerifyEmail(_email, false);
                    DataSource?.UpdateViewItem(CreateEmailResendButton(false));
                    SetResendEmailTimer();
                }, enabledButton), null),
            }), id: EmailResendButtonIdentifier);
        }

        private void SetResendEmailTimer()
        {
            // One-shot 10,000 ms timer kept in the field so WillDisappear can stop it and
            // WillAppear restart it; restarting begins a fresh full interval.
            _disabledButtonTimer = new System.Timers.Timer(10000)
            {
                AutoReset = false
            };
            _disabledButtonTimer.Elapsed += (sender, args) =>
            {
                // Clearing the field first means a later WillDisappear finds nothing to stop once
                // the cooldown has ended.
                _disabledButtonTimer = null;
                DataSource?.UpdateViewItem(CreateEmailResendButton());
            };
            _disabledButtonTimer.Start();
        }

        private void PollEmailVerification()
        {
            // Only one poll loop exists at a time, so repeated visits to VerifyEmail reuse the
            // running timer.
            if (_emailVerificationTimer != null)
            {
                return;
            }
            // With AutoReset false, each 2,000 ms tick fires once and the handler restarts the
            // timer itself only after the previous check returns, so checks never overlap.
            _emailVerificationTimer = new System.Timers.Timer(2000);

            _emailVerificationTimer.Elapsed += async (sender, e) =>
            {
                if (_shouldPauseEmailVerification)
                {
                    return;
                }
                await _authenticationService.IsEmailVerified(_email).ContinueOnSameThread(t =>
                {
                    // The flag is checked again after the await because the view may have
                    // disappeared while the request was running.
                    if (_shouldPauseEmailVerification)
                    {
                        return;
                    }

                    // Not verified yet, so the next check is scheduled 2 seconds from now.
                    if (!t.Result)
                    {
                        _emailVerificationTimer.Start();
                        return;
                    }

                    // Verified: the timer is disposed and cleared before the state change so a
                    // later visit to VerifyEmail can start a new poll.
                    _emailVerificationTimer.Dispose();
                    _emailVerificationTimer = null;
                    ViewState = ViewState.EnterPhoneNumber;
                });
            };
            _emailVerificationTimer.AutoReset = false;
            _emailVerificationTimer.Start();
        }

        private void SetupEnterPhoneViewState()
        {
            AnalyticsLoggerDelegate.LogEvent?.Invoke("phone_verification_view");

            var viewItems = CreatePageView(
                title: AuthenticationResources.EnterPhoneNumberTitle,
                body: AuthenticationResources.EnterPhoneNumberBodyText,
                inputFields: new[]
                {
                    new ViewItem(ViewTypes.InputFieldWithIcon, new InputFieldWithIcon(string.Empty, string.Empty, "baseline_phone_black_24", InputFieldType.Phone, AuthenticationResources.EnterPhoneNumberPlaceholder, style: SelmeTiaTextStyle.InputFieldStyle()), id: PhoneNumberIdentifier)
                },
                buttonPositive: new Button(AuthenticationResources.EnterPhoneNumberNextButtonCaption, () =>
                {
                    AnalyticsLoggerDelegate.LogEvent?.Invoke("phone_verification_send_again");
                    // Validates the entered number and asks the service to send a code; a sent
                    // request moves on to VerifyPhoneNumber.
                    RequestPhoneVerification();
                }));
            DataSource?.UpdateView(viewItems);
        }

        /// <summary>
        /// existingAccount decides where a code goes: Login with the code for an existing account,
        /// VerifyPhone for a new one.
        /// </summary>
        private void SetupVerifyPhoneNumberViewState(string phoneNumber, bool existingAccount)
        {
            // The cooldown and the automatic code listener start before rendering, and the resend
            // bar is first built disabled.
            SetResendOtpTimer(existingAccount);
            ListenForOtp(existingAccount);
            
            var viewItems = CreatePageView(
                title: AuthenticationResources.VerifyPhoneTitle,
                body: string.Format(AuthenticationResources.VerifyPhoneBodyText, phoneNumber),
                inputFields: new[]
                {
                    CreateOtpViewItem(existingAccount)
                });
            viewItems.Add(CreateOtpResendButton(existingAccount, false));
            DataSource.UpdateView(viewItems);
        }

        /// <summary>
        /// Same one-shot 10-second cooldown as the email screen, but it re-enables the code resend
        /// bar for the same kind of account.
        /// </summary>
        private void SetResendOtpTimer(bool existingAccount)
        {
            _disabledButtonTimer = new System.Timers.Timer(10000)
            {
                AutoReset = false
            };
            _disabledButtonTimer.Elapsed += (sender, args) =>
            {
                _disabledButtonTimer = null;
                DataSource?.UpdateViewItem(CreateOtpResendButton(existingAccount, true));
            };
            _disabledButtonTimer.Start();
        }

        private ViewItem CreateOtpResendButton(bool existingAccount, bool enabledButton = true)
        {
            return new ViewItem(ViewTypes.ViewBar, new VerticalBar(new[]
            {
                new ViewItem(ViewTypes.Spacer, new Spacer(0,0)),
                new ViewItem(ViewTypes.ButtonSecondary, new Button(AuthenticationResources.VerifyPhoneResendButtonCaption,() =>
                {
                    // For an existing account a resend repeats the password login, which makes the
                    // service send a new code; since the state is already VerifyPhoneNumber, the
                    // setter returns early and only the stored phone number and password are
                    // refreshed.
                    if (existingAccount)
                    {
                        Login();
                    }
                    else
                    {
                        // For a new account the phone verification request is repeated with the
                        // phone number field value.
                        RequestPhoneVerification();
                    }
                    DataSource?.UpdateViewItem(CreateOtpResendButton(existingAccount, false));
                    SetResendOtpTimer(existingAccount);
                }, enabledButton), null),
            }), id:OtpResendButtonIdentifier);
        }

        private void InvalidOtp(bool existingAccount)
        {
            // Shows the incorrect-code error on the code field and re-enables the resend bar at
            // once, without waiting for a cooldown.
            DataSource?.UpdateViewItem(CreateOtpViewItem(existingAccount, AuthenticationResources.VerifyPhoneIncorrectOtp));
            DataSource?.UpdateViewItem(CreateOtpResendButton(existingAccount));
        }

        private ViewItem CreateOtpViewItem(bool existingAccount, string errorText = null)
        {
            return new ViewItem(ViewTypes.InputFieldWithIcon, new InputFieldWithIcon(
                    emptyText: null,
                    initialText: string.Empty,
                    icon: string.Empty,
                    inputFieldType: InputFieldType.Otp,
                    placeholder: AuthenticationResources.VerifyPhonePlaceholder,
                    errorText: errorText,
                    updatedCallback: newValue =>
                    {
                        // The resend bar is enabled only while the code field is empty, so typing
                        // disables it and clearing the field enables it again.
                        DataSource?.UpdateViewItem(CreateOtpResendButton(existingAccount, newValue.Length == 0));
                        // Only a complete 6-character code is submitted: typing "12345" does
                        // nothing, and the sixth character triggers the call.
                        if (newValue.Length != 6)
                        {
                            return;
                        }
                        if (existingAccount)
                        {
                            Login(newValue);
                            return;
                        }
                        VerifyPhone(newValue);
                    },
                    style: SelmeTiaTextStyle.InputFieldStyle()),
                id: OtpIdentifier);
        }

        private void SetupCreatePasswordViewState()
        {
            var viewItems = CreatePageView(
                title: AuthenticationResources.CreatePasswordTitle,
                body: string.Format(AuthenticationResources.CreatePasswordBodyText, _email, _phoneNumber),
                inputFields: new[]
                {
                    CreateNewPasswordField(),
                    CreateRepeatPasswordField()
                },
                buttonPositive: new Button(AuthenticationResources.CreatePasswordButtonCaption, () =>
                {
                    // ValidPassword both checks the fields and, on success, stores the value in
                    // _password, which is then passed to CreateAccount.
                    if (ValidPassword)
                    {
                        CreateAccount(_password);
                    }
                }));
            DataSource.UpdateView(viewItems);
        }

        /// <summary>
        /// Getter with side effects: on failure it replaces the offending field with one that shows
        /// an error and keeps the typed text; on success it stores the password in _password.
        /// </summary>
        private bool ValidPassword
        {
            get
            {
                var passwordValue = DataSource.GetStringValue(NewPasswordIdentifier);
                var repeatValue = DataSource.GetStringValue(RepeatPasswordIdentifier);

                // Only the first field is length-checked; for example "abc12" has 5 characters,
                // below 8, so the short-password error appears there and the match check is
                // skipped.
                if (passwordValue.Length < MinimumPasswordLength)
                {
                    DataSource?.UpdateViewItem(CreateNewPasswordField(passwordValue, AuthenticationResources.CreatePasswordShortErrorMessage));
                    return false;
                }
                // The repeat field is only compared for exact equality, and any mismatch puts the
                // error on the repeat field.
                if (passwordValue != repeatValue)
                {
                    DataSource?.UpdateViewItem(CreateRepeatPasswordField(repeatValue, AuthenticationResources.CreatePasswordsDoNotMatchErrorMessage));
                    return false;
                }
                _password = passwordValue;
                return true;
            }
        }

        /// <summary>
        /// initialText lets a re-render keep what the user typed when an error is added or removed.
        /// </summary>
        private ViewItem CreateNewPasswordField(string value = null, string passwordFieldErrorText = null)
        {
            return new ViewItem(ViewTypes.InputFieldWithIcon,
                    new InputFieldWithIcon(
                        emptyText: string.Empty,
                        initialText: value,
                        icon: "baseline_lock_black_24",
                        inputFieldType: InputFieldType.Secret,
                        placeholder: AuthenticationResources.CreatePasswordPlaceholder,
                        errorText: passwordFieldErrorText,
                        updatedCallback: newValue =>
                        {
                            // While an error is shown, the first edit replaces the field with an
                            // error-free copy holding the new text; that copy has no error, so
                            // later edits do nothing.
                            if (passwordFieldErrorText != null)
                            {
                                DataSource?.UpdateViewItem(CreateNewPasswordField(newValue));
                            }
                        },
                        style: SelmeTiaTextStyle.InputFieldStyle()),
                    id: NewPasswordIdentifier);
        }

        private ViewItem CreateRepeatPasswordField(string value = null, string repeatPasswordErrorText = null)
        {
            return new ViewItem(ViewTypes.InputFieldWithIcon,
                    new InputFieldWithIcon(
                        emptyText: string.Empty,
                        initialText: value,
                        icon: "baseline_lock_black_24",
                        inputFieldType: InputFieldType.Secret,
                        placeholder: AuthenticationResources.CreatePasswordRepeatPlaceholder,
                        errorText: repeatPasswordErrorText,
                        updatedCallback: newValue =>
                        {
                            // Same clear-on-first-edit rule as the new password field.
                            if (repeatPasswordErrorText != null)
                            {
                                DataSource?.UpdateViewItem(CreateRepeatPasswordField(newValue));
                            }
                        },
                        style: SelmeTiaTextStyle.InputFieldStyle()),
                    id: RepeatPasswordIdentifier);
        }
        
        /// <summary>
        /// Final step, reached only on iOS when alarm notification permission has not yet been
        /// asked for; CreateFinishingProgressView makes that choice.
        /// </summary>
        private void SetupSummary()
        {
            if (ViewDelegate != null)
            {
                ViewDelegate.ScreenTitle = AuthenticationResources.RestoreBackupSummaryTitle;
            }

            var viewItems = CreatePageView(
                title: AuthenticationResources.RestoreBackupSummaryTitle,
                body: AuthenticationResources.RestoreBackupSummaryExplanatoryText,
                buttonPositive: new Button(AuthenticationResources.RestoreBackupSummaryContinueButtonCaption, () =>
                {
                    // Whatever the permission result, the flow completes; the notification
                    // reschedule then runs on a separate task after Completed has already started
                    // the dismissal.
                    ViewDelegate.RequestPermission(PermissionType.AlarmNotification)
                        .ContinueOnSameThread(t =>
                        {
                            ViewState = ViewState.Completed;

                            // Now we've done the permissions, reschedule.
                            var rescheduleTask = new Task(() =>
                            {
                                NotificationController.Reschedule(ScheduleType.All, AlarmScheduleReason.BackupRetrieved);
                            });
                            rescheduleTask.Start();
                        });
                }));
            DataSource.UpdateView(viewItems);
        }
        #endregion
        
        /// <summary>
        /// Resolves the view model from the global Autofac scope on each access.
        /// </summary>
        public static IListViewModel Instance => DI.Container.GlobalLifetimeScope.Resolve<IAuthenticationViewModel>();
        
        /// <summary>
        /// Resolved on each use; it supplies the platform that decides header visibility and
        /// whether the Summary step is needed.
        /// </summary>
        private static IDeviceInfo _deviceInfo => DI.Container.GlobalLifetimeScope.Resolve<IDeviceInfo>();
        
        /// <summary>
        /// Chooses the entry screen and the screen title; DismissViewModel resets it to Both.
        /// </summary>
        public AccountType Type { get; set; }
        
        public ViewState ViewState
        {
            get => _viewState;
            set
            {
                // Assigning the current state again is ignored, so no screen is rebuilt and
                // nothing is logged.
                if (value == _viewState)
                {
                    return;
                }
                
                // Each case runs its screen setup before _viewState is updated, so setup code
                // still sees the previous state.
                switch (value)
                {
                    case ViewState.Locked:
                        AnalyticsLogger.LogView("auth_locked");
                        SetupLockedState();
                        break;
                    case ViewState.LoginOrRegister:
                        AnalyticsLogger.LogView("auth_login_or_register");
                        AnalyticsLogger.Log("backup_setup_start", new Dictionary<string, string> { { "type", Type.ToString() } });
                        SetupInitialViewState();
                        break;
                    case ViewState.VerifyEmail:
                        AnalyticsLogger.LogView("verify_email");
                        AnalyticsLogger.Log("backup_setup_verify_email");
                        SetupValidateEmailViewState(_email);
                        break;
                    case ViewState.EnterPhoneNumber:
                        AnalyticsLogger.LogView("auth_enter_phone_number");
                        AnalyticsLogger.Log("backup_setup_enter_phone");
                        SetupEnterPhoneViewState();
                        break;
                    case ViewState.VerifyPhoneNumber:
                        AnalyticsLogger.LogView("auth_verify_phone_number");
                        AnalyticsLogger.Log("backup_setup_verify_phone");
                        // existingAccount comes from the previous state: arriving from Login or
                        // LoginOrRegister after a password login means an existing account, while
                        // arriving from EnterPhoneNumber means a new one.
                        SetupVerifyPhoneNumberViewState(_phoneNumber,
                            _viewState == ViewState.Login || _viewState == ViewState.LoginOrRegister);
                        break;
                    case ViewState.CreatePassword:
                        AnalyticsLogger.LogView("auth_create_password");
                        AnalyticsLogger.Log("backup_setup_create_password");
                        SetupCreatePasswordViewState();
                        break;
                    case ViewState.ThereCanBeOnlyOne:
                        AnalyticsLogger.LogView("auth_there_can_be_only_one");
                        AnalyticsLogger.Log("backup_setup_got_existing_account");
                        SetupThereCanBeOnlyOneViewState();
                        break;
                    case ViewState.ConfirmOverwrite:
                        AnalyticsLogger.LogView("auth_confirm_overwrite");
                        AnalyticsLogger.Log("backup_setup_confirm_overwrite");
                        SetupConfirmOverwriteViewState();
                        break;
                    case ViewState.Login:
                        AnalyticsLogger.LogView("auth_login");
                        AnalyticsLogger.Log("backup_setup_login_password");
                        SetupLoginViewState();
                        break;
                    case ViewState.PullBackup:
                        
                        AnalyticsLogger.LogView("auth_pulling_backup");
                        AnalyticsLogger.Log("backup_setup_pulling_backup");
                        SetupPullingViewState();
                        break;
                    case ViewState.Summary:
                        AnalyticsLogger.LogView("auth_summary_request_notifications");
                        SetupSummary();
                        break;
                    case ViewState.Completed:
                        AnalyticsLogger.LogView("auth_completed");
                        AnalyticsLogger.Log("backup_setup_completed");
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(value), value, null);
                    // NotSet builds nothing; it is the reset value that DismissViewModel assigns.
                    case ViewState.NotSet:
                        break;
                }

                _viewState = value;
                // The state is assigned before dismissing, so DidDismiss sees Completed and takes
                // the successful path.
                if (_viewState == ViewState.Completed) { 
                    DidDismiss(true); 
                }
            }
        }

        public ViewModel(IAuthenticationService authenticationService)
        {
            _authenticationService = authenticationService;
        }

        /// <summary>
        /// On first appearance a locked account starts at Locked and any other at LoginOrRegister;
        /// later appearances keep the current step and resume any paused timers.
        /// </summary>
        public override void WillAppear(IListViewDataSource dataSource, IViewDelegate viewDelegate, IDialogHandler dialogHandler,  IRouter router)
        {
            base.WillAppear(dataSource, viewDelegate, dialogHandler, router);
            viewDelegate.UpdateBackground("background_gradient");
            ViewDelegate.ScreenTitle = Type == AccountType.Locked ? AuthenticationResources.LockedTitle : AuthenticationResources.AuthenticateTitle;
            if (_viewState == ViewState.NotSet)
            {
                ViewState = Type == AccountType.Locked ? ViewState.Locked : ViewState.LoginOrRegister;
            }

            // Resuming the email poll waits a new 2 seconds before the next check.
            if (_shouldPauseEmailVerification)
            {
                _shouldPauseEmailVerification = false;
                _emailVerificationTimer?.Start();
            }

            if (_shouldResetDisabledButtonTimer)
            {
                _shouldResetDisabledButtonTimer = false;
                _disabledButtonTimer?.Start();
            }
        }

        /// <summary>
        /// Runs the normal appearance logic first and then stores the receiver that later
        /// ListenForOtp calls use.
        /// </summary>
        public void WillAppear(IListViewDataSource dataSource, IViewDelegate viewDelegate, IDialogHandler dialogHandler, IRouter router, IOtpReceiver otpReceiver)
        {
            WillAppear(dataSource, viewDelegate, dialogHandler, router);
            _otpReceiver = otpReceiver;
        }

        /// <summary>
        /// Stops the timers without discarding them and records which ones to restart, so returning
        /// to the view continues the same step.
        /// </summary>
        public override void WillDisappear()
        {
            base.WillDisappear();
            _otpReceiver = null;
            if (_emailVerificationTimer != null)
            {
                _emailVerificationTimer.Stop();
                _shouldPauseEmailVerification = true;
            }

            if (_disabledButtonTimer != null)
            {
                _disabledButtonTimer.Stop();
                _shouldResetDisabledButtonTimer = true;
            }
        }

        /// <summary>
        /// Handles a dismissal request according to the current step. Before any real input it
        /// closes at once, mid-flow it asks for confirmation, while a backup is being pulled it
        /// refuses, and on Completed it closes successfully.
        /// </summary>
        public override void DidDismiss(bool successFull)
        {
            switch (_viewState)
            {
                case ViewState.NotSet:
                    DismissViewModel(false);
                    break;
                case ViewState.Locked:
                    DialogHandler?.ShowDialog(ConfirmDismissLocked);
                    break;
                case ViewState.LoginOrRegister:
                    AnalyticsLoggerDelegate.LogEvent?.Invoke("email_verification_cancel");
                    // For a locked account, backing out of the login screen returns to the locked
                    // screen instead of closing.
                    if (Type == AccountType.Locked)
                    {
                        ViewState = ViewState.Locked;
                        break;
                    }
                    DismissViewModel(false);
                    break;
                case ViewState.VerifyEmail:
                    AnalyticsLoggerDelegate.LogEvent?.Invoke("email_verification_cancel");
                    DialogHandler?.ShowDialog(ConfirmDismiss);
                    break;
                case ViewState.EnterPhoneNumber:
                    DialogHandler?.ShowDialog(ConfirmDismiss);
                    break;
                case ViewState.VerifyPhoneNumber:
                    AnalyticsLoggerDelegate.LogEvent?.Invoke("phone_verification_cancel");
                    DialogHandler?.ShowDialog(ConfirmDismiss);
                    break;
                case ViewState.CreatePassword:
                    DialogHandler?.ShowDialog(ConfirmDismiss);
                    break;
                case ViewState.ThereCanBeOnlyOne:
                    DialogHandler?.ShowDialog(ConfirmDismiss);
                    break;
                case ViewState.ConfirmOverwrite:
                    DialogHandler?.ShowDialog(ConfirmDismiss);
                    break;
                case ViewState.Login:
                    DialogHandler?.ShowDialog(ConfirmDismiss);
                    break;
                case ViewState.Summary:
                    DialogHandler?.ShowDialog(ConfirmDismiss);
                    break;
                case ViewState.Completed:
                    DismissViewModel(true);
                    break;
                case ViewState.PullBackup:
                    DialogHandler?.ShowDialog(CantDismissPulling);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Settles the caller's task, closes the view and resets state and Type, so the next
        /// showing starts from the entry screen.
        /// </summary>
        private void DismissViewModel(bool successful)
        {
            if (successful)
            {
                CompletionSource?.TrySetResult(string.Empty);
            }
            else
            {
                CompletionSource?.SetCanceled();
            }

            ViewDelegate?.Dismiss(successful);
            // This goes through the setter, but the NotSet case builds no screen.
            ViewState = ViewState.NotSet;
            Type = AccountType.Both;

            // This needs to be after dismiss
            if (successful)
            {
                MessageBus.Instance.Post<AccountChanged>();
            }
        }

        /// <summary>
        /// Both and Existing share the combined login-or-register screen, New gets the
        /// register-only screen, and Locked gets the screen that asks for email and password
        /// directly.
        /// </summary>
        private void SetupInitialViewState()
        {
            switch (Type)
            {
                case AccountType.Both:
                    DataSource.UpdateView(SetupInitialLoginOrRegisterScreen());
                    break;
                case AccountType.New:
                    DataSource.UpdateView(SetupInitialRegisterScreen());
                    break;
                case AccountType.Existing:
                    DataSource.UpdateView(SetupInitialLoginOrRegisterScreen());
                    break;
                case AccountType.Locked:
                    DataSource.UpdateView(SetupInitialLoginScreen());
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Same layout as the register-only screen, but VerifyEmail runs with registerOnly false,
        /// so an email that is already taken leads to the existing-account path.
        /// </summary>
        private List<ViewItem> SetupInitialLoginOrRegisterScreen()
        {
            var viewItems = new List<ViewItem>{ CreateRelativeSpacer() };
            viewItems.AddRange(CreateHeaderViewItem(AuthenticationResources.LoginOrRegisterTitle));
            viewItems.AddRange(new []
            {
                CreateBodyViewItem(AuthenticationResources.LoginOrRegisterBodyText),
                new ViewItem(ViewTypes.InputFieldWithIcon, new InputFieldWithIcon(
                    emptyText: string.Empty,
                    initialText: string.Empty,
                    icon: "baseline_mail_black_24",
                    inputFieldType: InputFieldType.Email,
                    placeholder: AuthenticationResources.LoginOrRegisterEmailFormFieldPlaceholder,
                    style: SelmeTiaTextStyle.InputFieldStyle()),
                    id: EmailIdentifier),
                    CreateRelativeSpacer(),
                    CreateButtonBar(positive: new Button(AuthenticationResources.LoginOrRegisterContinueButtonCaption, () =>
                    {
                        AnalyticsLoggerDelegate.LogEvent?.Invoke("register_or_login_next");
                        VerifyEmail(DataSource.GetStringValue(EmailIdentifier));
                    }))});
            return viewItems;
        }

        /// <summary>
        /// async void, so callers cannot await it; its UI changes happen when the service replies.
        /// </summary>
        private async void VerifyEmail(string email, bool registerOnly = false)
        {
            // Blank or whitespace input shows the generic failure dialog without calling the
            // service.
            if ((email).IsNullOrWhiteSpace())
            {
                DialogHandler?.ShowDialog(RequestFailed);
                return;
            }

            DialogHandler?.ShowProgressDialog(AuthenticationResources.ProgressDialogSendingEmail);
            AnalyticsLoggerDelegate.LogEvent?.Invoke("register_or_login_next");
            await _authenticationService.VerifyEmail(email).ContinueOnSameThread(async verifyResult =>
            {
                await DismissProgressDialog();
                // _email is stored only for outcomes that continue the flow, because the next
                // state's setup and later service calls read it.
                switch (verifyResult.Result)
                {
                    case VerifyEmailResult.Failed:
                        DialogHandler?.ShowDialog(RequestFailed);
                        break;
                    case VerifyEmailResult.AlreadyTaken:
                        // In register-only mode a taken email ends with a dialog; otherwise it
                        // leads to ThereCanBeOnlyOne and the login path.
                        if (registerOnly)
                        {
                            DialogHandler?.ShowDialog(EmailInUse);
                        }
                        else
                        {
                            _email = email;
                            ViewState = ViewState.ThereCanBeOnlyOne;
                        }
                        break;
                    case VerifyEmailResult.VerificationRequestSent:
                        _email = email;
                        ViewState = ViewState.VerifyEmail;
                        break;
                    // An email that is already verified skips the polling screen and goes straight
                    // to phone entry.
                    case VerifyEmailResult.Verified:
                        _email = email;
                        AnalyticsLoggerDelegate.LogEvent?.Invoke("email_verification_accept");
                        ViewState = ViewState.EnterPhoneNumber;
                        break;
                    case VerifyEmailResult.TooManyAttempts:
                        DialogHandler?.ShowDialog(TooManyAttempts);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            });
        }

        private void RequestPhoneVerification()
        {
            // The out value is written to _phoneNumber whether or not validation passes; the send
            // request and later code checks use that value.
            if (!Backup.IsValidPhonenumber(DataSource.GetStringValue(PhoneNumberIdentifier), out _phoneNumber))
            {
                DialogHandler?.ShowDialog(RequestFailed);
                return;
            }

            DialogHandler?.ShowProgressDialog(AuthenticationResources.ProgressDialogSendingPhone);
            _authenticationService.VerifyPhoneNumber(_phoneNumber).ContinueOnSameThread(async t =>
            {
                await DismissProgressDialog();
                switch (t.Result)
                {
                    case PhoneNumberVerificationResult.RequestSent:
                        // The previous state here is EnterPhoneNumber, so the code screen treats
                        // this as a new account.
                        ViewState = ViewState.VerifyPhoneNumber;
                        break;
                    case PhoneNumberVerificationResult.Failed:
                        DialogHandler?.ShowDialog(RequestFailed);
                        break;
                    case PhoneNumberVerificationResult.TooManyAttempts:
                        DialogHandler?.ShowDialog(TooManyAttempts);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            });
        }

        /// <summary>
        /// Copies the field to a local so that a WillDisappear clearing it meanwhile does not
        /// affect this call; with no receiver the user must type the code.
        /// </summary>
        private void ListenForOtp(bool existingAccount)
        {
            var otpReceiver = _otpReceiver;
            if (otpReceiver == null)
            {
                return;
            }

            otpReceiver.ListenForOtp().ContinueOnSameThread(t =>
            {
                var otp = t.Result;
                // A null result means no code arrived, and nothing is submitted.
                if (otp == null)
                {
                    return;
                }
                if (existingAccount)
                {
                    Login(otp);
                    return;
                }
                VerifyPhone(otp);
            });
        }

        /// <summary>
        /// Checks a code against _phoneNumber for a new account; only Valid moves on, Invalid marks
        /// the code field and Failed shows the generic dialog.
        /// </summary>
        private void VerifyPhone(string otp)
        {
            DialogHandler?.ShowProgressDialog(AuthenticationResources.ProgressDialogSendingOtp);
            _authenticationService.VerifyOtp(_phoneNumber, otp).ContinueOnSameThread(async t =>
            {
                await DismissProgressDialog();
                switch (t.Result)
                {
                    case OtpVerificationResult.Failed:
                        DialogHandler?.ShowDialog(RequestFailed);
                        break;
                    case OtpVerificationResult.Invalid:
                        InvalidOtp(false);
                        break;
                    case OtpVerificationResult.Valid:
                        // Password creation follows, and its button calls CreateAccount with the
                        // stored email and phone number.
                        ViewState = ViewState.CreatePassword;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            });
        }

        /// <summary>
        /// Registers the account with the stored email and phone number, the chosen password and
        /// the password of the resolved ICurrentApiUser.
        /// </summary>
        private void CreateAccount(string password)
        {
            DialogHandler?.ShowProgressDialog(AuthenticationResources.ProgressDialogCreatingAccount);

            var authApiUser = DI.Container.Resolve<ICurrentApiUser>();
            _authenticationService.UpdateAccount(_email, password, authApiUser.Password, _phoneNumber).ContinueOnSameThread(async t =>
            {
                await DismissProgressDialog();
                // Success completes the flow; any other result is logged and its value appended to
                // the failure dialog body.
                if (t.Result == UpdateResult.Success)
                {
                    ViewState = ViewState.Completed;
                    return;
                }
                AnalyticsLoggerDelegate.LogEvent?.Invoke("create_account_failed", null,
                    new Dictionary<string, string> { { "Result", t.Result.ToString() }, { "email ", _email } });
                DialogHandler?.ShowDialog(FailedToCreateAccount(t.Result));
            });
        }

        /// <summary>
        /// Password login for an existing account; a stored _password is used in preference to the
        /// field, so a code resend reuses it without reading the form.
        /// </summary>
        private void Login()
        {
            DialogHandler?.ShowProgressDialog(AuthenticationResources.ProgressDialogSendingPassword);
            var password = _password ?? DataSource.GetStringValue(PasswordIdentifier);

            _authenticationService.AuthenticateUser(_email, password).ContinueOnSameThread(async t =>
            {
                switch (t.Result.Result)
                {
                    // The service asks for a second factor, so the phone number from the response
                    // and the password are stored for Login(otp) and the code screen is shown.
                    case AuthenticateResult.OtpSent:
                        await DismissProgressDialog();
                        _phoneNumber = t.Result.OtpSentResponse.PhoneNumber;
                        _password = password;
                        ViewState = ViewState.VerifyPhoneNumber;
                        break;
                    // The progress dialog stays up here; SetUserAndPullBackup dismisses it after
                    // the new user is set.
                    case AuthenticateResult.Succeeded:
                        SetUserAndPullBackup(t.Result.User);
                        break;
                    // Re-renders the password field with the typed value and an error; the next
                    // edit clears the error.
                    case AuthenticateResult.InvalidCredentials:
                        await DismissProgressDialog();
                        DataSource?.UpdateViewItem(CreateLoginPasswordInputField(password, AuthenticationResources.LoginPasswordIncorrectErrorMessage));
                        break;
                    default:
                        await DismissProgressDialog();
                        DialogHandler?.ShowDialog(RequestFailed);
                        break;
                }
            });
        }

        /// <summary>
        /// Second-factor login using the email and password stored by Login(); success pulls the
        /// backup, and a wrong code marks the field.
        /// </summary>
        private void Login(string otp)
        {
            DialogHandler?.ShowProgressDialog(AuthenticationResources.ProgressDialogSendingOtp);
            
            _authenticationService.AuthenticateUser(_email, _password, otp).ContinueOnSameThread(async t =>
            {
                switch (t.Result.Result)
                {
                    case AuthenticateResult.Succeeded:
                        SetUserAndPullBackup(t.Result.User);
                        break;
                    case AuthenticateResult.InvalidOtp:
                        await DismissProgressDialog();
                        InvalidOtp(true);
                        break;
                    default:
                        await DismissProgressDialog();
                        DialogHandler?.ShowDialog(RequestFailed);
                        break;
                }
            });
        }

        /// <summary>
        /// Order matters: the new user is set first, then the dialog is closed, and only then the
        /// pull screen is shown and the sync listener registered.
        /// </summary>
        private async Task SetUserAndPullBackup(OauthUser user)
        {
            await DI.Container.SetNewUser(user, _email);
            await DismissProgressDialog();
            ViewState = ViewState.PullBackup;
        }

        /// <summary>
        /// Awaits the handler's dismissal, or completes immediately when no dialog handler is
        /// attached.
        /// </summary>
        private async Task DismissProgressDialog()
        {
            await (DialogHandler?.DismissProgressDialog() ?? Task.CompletedTask);
        }

        /// <summary>
        /// Each dialog property builds a new DialogModel on every access.
        /// </summary>
        private static DialogModel RequestFailed => new DialogModel(AppResources.SomethingWentWrongTitle,
            AppResources.SomethingWentWrongBody, new DialogButton(AppResources.DialogOk, () => AnalyticsLogger.LogButtonTap("request_failed_ok")));

        private static DialogModel EmailInUse => new DialogModel(AuthenticationResources.EmailAlreadyInUseTitle,
            AuthenticationResources.EmailAlreadyInUseBody, new DialogButton(AppResources.DialogOk, () => AnalyticsLogger.LogButtonTap("email_in_use_ok")));

        private static DialogModel TooManyAttempts => new DialogModel(AppResources.TooManyAttemptsTitle,
            AppResources.TooManyAttemptsBody, new DialogButton(AppResources.DialogOk, () => AnalyticsLogger.LogButtonTap("too_many_attempts_ok")));

        /// <summary>
        /// Adding the enum to the localized body ends the body with the result's name.
        /// </summary>
        private static DialogModel FailedToCreateAccount(UpdateResult result) => new DialogModel(AuthenticationResources.CreateAccountFailedTitle,
            AuthenticationResources.CreateAccountFailedBody + result, new DialogButton(AppResources.DialogOk, () => AnalyticsLogger.LogButtonTap("create_account_failed_ok")));

        /// <summary>
        /// Confirming closes the flow as cancelled through DismissViewModel(false).
        /// </summary>
        private DialogModel ConfirmDismiss => new DialogModel(AuthenticationResources.DismissConfirmTitle, AuthenticationResources.DismissConfirmMessage,
            new DialogButton(AuthenticationResources.DialogNo, () => AnalyticsLogger.LogButtonTap("confirm_dismiss_cancel")),
            new DialogButton(AuthenticationResources.DialogYes, () => {
                AnalyticsLogger.LogButtonTap("confirm_dismiss_ok");
                DismissViewModel(false);
            }));
        
        private DialogModel ConfirmDismissLocked => new DialogModel(AuthenticationResources.DismissLockedStateConfirmTitle, AuthenticationResources.DismissLockedStateConfirmMessage,
            new DialogButton(AuthenticationResources.Cancel, () => AnalyticsLogger.LogButtonTap("confirm_dismiss_locked_cancel")),
        new DialogButton(AuthenticationResources.ConfirmCloseApp, () => {
            AnalyticsLogger.LogButtonTap("confirm_dismiss_locked_ok");
            DismissViewModel(false);
        }));
        
        private static DialogModel CantDismissPulling => new DialogModel(AuthenticationResources.DimissPullingTitle, AuthenticationResources.DimissPullingMessage,
            new DialogButton(AppResources.DialogOk, () => AnalyticsLogger.LogButtonTap("cant_dismiss_pulling_ok"))
            );

        #region Locked state

        /// <summary>
        /// Screen for a logged-out account, offering either login or a full reset of the app data.
        /// </summary>
        private void SetupLockedState()
        {
            var viewItems = new List<ViewItem>
            {
                CreateRelativeSpacer(),
                new ViewItem(ViewTypes.Image, new Image("baseline_warning_white_96", SelmeTiaColor.Teal)),
                CreateRelativeSpacer()
            };
            viewItems.AddRange(CreateHeaderViewItem(AuthenticationResources.AccountLoggedOutTitle));
            viewItems.AddRange(new[]
            {
                CreateBodyViewItem(AuthenticationResources.AccountLoggedOutMessage),
                CreateRelativeSpacer(),
                new ViewItem(ViewTypes.ButtonSecondary, new Button(AuthenticationResources.AccountLoggedOutLogin,() =>
                {
                    AnalyticsLogger.LogButtonTap("login_or_register");
                    ViewState = ViewState.LoginOrRegister;
                }, 
                margin: Margins.Default)),
                new ViewItem(ViewTypes.ButtonFlatInverted, new Button(AuthenticationResources.AccountLoggedOutNoAccount,() =>
                {
                    AnalyticsLogger.LogButtonTap("clear_app");
                    DialogHandler?.ShowDialog(ConfirmCleanApp);
                },
                margin: Margins.Only(16, 8, 16, 16)))

            });

            DataSource?.UpdateView(viewItems);
        }

        /// <summary>
        /// The reset sets no user, waits 1,000 ms while the progress dialog is shown, then moves to
        /// Completed, which closes the flow through the successful dismissal path.
        /// </summary>
        private DialogModel ConfirmCleanApp => new DialogModel(AuthenticationResources.CleanAppConfirmTitle, AuthenticationResources.CleanAppConfirmMessage,
            new DialogButton(AuthenticationResources.Cancel, () => AnalyticsLogger.LogButtonTap("clear_app_cancel")),
            new DialogButton(AuthenticationResources.ConfirmClearApp, async () => {
                AnalyticsLogger.LogButtonTap("clear_app_continue");
                DialogHandler?.ShowProgressDialog(AuthenticationResources.AccountLoggedOutResetting);
                
                await DI.Container.SetNewUser(null,null);
                await Task.Delay(1000);
                await DismissProgressDialog();
                ViewState = ViewState.Completed;
            }));

        #endregion

        #region Initial login

        /// <summary>
        /// Used when Type is Locked: email and password are entered together and go straight to
        /// Login, without the email verification step.
        /// </summary>
        private List<ViewItem> SetupInitialLoginScreen()
        {
            var title = AuthenticationResources.LoginTitle;
            var viewItems = new List<ViewItem> { CreateRelativeSpacer() };
            viewItems.AddRange(CreateHeaderViewItem(title));
            viewItems.AddRange(new[]
            {
                CreateBodyViewItem(AuthenticationResources.LoginWithEmailBodyText),
                new ViewItem(ViewTypes.InputFieldWithIcon, new InputFieldWithIcon(
                    emptyText: string.Empty,
                    initialText: string.Empty,
                    icon: "baseline_mail_black_24",
                    inputFieldType: InputFieldType.Email,
                    placeholder: AuthenticationResources.LoginOrRegisterEmailFormFieldPlaceholder,
                    style: SelmeTiaTextStyle.InputFieldStyle()),
                    id: EmailIdentifier),
                CreateLoginPasswordInputField(),
                CreatePasswordForgetButton(),
                CreateRelativeSpacer(),
                CreateButtonBar(positive: new Button(AuthenticationResources.LoginOrRegisterContinueButtonCaption, () =>
                    {
                        AnalyticsLoggerDelegate.LogEvent?.Invoke("login_next");
                        AnalyticsLogger.LogButtonTap("login_next");
                        // The email is stored before Login runs because Login sends _email.
                        _email = DataSource.GetStringValue(EmailIdentifier);
                        if (_email.IsNullOrWhiteSpace())
                        {
                            DialogHandler?.ShowDialog(RequestFailed);
                            return;
                        }
                        Login();
                    }),
                negative: new Button(AuthenticationResources.Cancel, () =>
                    {
                        AnalyticsLogger.LogButtonTap("login_dismiss");
                        // In this state with Type Locked, DidDismiss returns to the locked screen.
                        DidDismiss(false);
                    }))
            });
            return viewItems;
        }

        private ViewItem CreatePasswordForgetButton()
        {
            return new ViewItem(ViewTypes.ButtonFlatInverted, new Button(AuthenticationResources.ForgotPasswordButton, () =>
            {
                Router?.OpenUri("https://account.example/reset-password");
            }));
        }

        /// <summary>
        /// Shown when the email already belongs to an account; the only way forward is the
        /// overwrite confirmation.
        /// </summary>
        private void SetupThereCanBeOnlyOneViewState()
        {
            var viewItems = CreatePageView(
                title: AuthenticationResources.ThereCanBeOnlyOneTitle,
                body: AuthenticationResources.ThereCanBeOnlyOneBodyText,
                buttonPositive: new Button(AuthenticationResources.ThereCanBeOnlyOneLoginButtonCaption, () =>
                {
                    AnalyticsLogger.LogButtonTap("login_on_this_device"); 
                    ViewState = ViewState.ConfirmOverwrite;
                })
            );
            DataSource.UpdateView(viewItems);
        }

        private void SetupConfirmOverwriteViewState()
        {
            // Falls back to fixed text when no first install date is known; otherwise the local
            // date is formatted as day, full month name and year.
            var dateString = LocalDefaults.Instance?.FirstInstallDate == null ? "de installatie" : LocalDefaults.Instance.FirstInstallDate.ToLocalTime().ToString("d MMMM yyyy");
            var viewItems = CreatePageView(
                title: AuthenticationResources.DataRemovalConfirmationTitle,
                body: string.Format(AuthenticationResources.DataRemovalConfirmationBody, dateString),
                inputFields: new[]
                {
                    CreateConfirmOverwriteInputField()
                },
                buttonPositive: new Button(AuthenticationResources.DataRemovalConfirmationContinue, () =>
                {
                    var value = DataSource?.GetStringValue(OverwriteIdentifier);
                    // The typed confirmation is compared to "selmetia" without regard to case, so
                    // "SelmeTia" or "SELMETIA" passes and opens the password login; anything else,
                    // including an empty field, shows the invalid-value error.
                    if (value?.ToLowerInvariant() == "selmetia")
                    {
                        ViewState = ViewState.Login;
                        return;
                    }
                    AnalyticsLogger.LogButtonTap("confirm_overwrite");
                    DataSource?.UpdateViewItem(CreateConfirmOverwriteInputField(value, AuthenticationResources.DataRemovalConfirmationInvalidValue));
                }),
                buttonNegative: new Button(AuthenticationResources.DataRemovalConfirmationCancel, () => 
                {
                    AnalyticsLogger.LogButtonTap("overwrite_cancel");
                    // In this state DidDismiss opens the confirm-dismiss dialog instead of closing
                    // at once.
                    DidDismiss(false);
                }));
            DataSource.UpdateView(viewItems);
        }

        /// <summary>
        /// Has no update callback, so an error stays visible until the continue button is pressed
        /// again.
        /// </summary>
        private ViewItem CreateConfirmOverwriteInputField(string value = null, string error = null)
        {
            return new ViewItem(ViewTypes.InputFieldWithIcon,
                    new InputFieldWithIcon(
                        emptyText: string.Empty,
                        initialText: value,
                        icon: string.Empty,
                        inputFieldType: InputFieldType.Text,
                        placeholder: "Bevestiging overschrijven",
                        errorText: error,
                        updatedCallback: null,
                        style: SelmeTiaTextStyle.InputFieldStyle()),
                    id: OverwriteIdentifier);
        }

        /// <summary>
        /// Reached only from ConfirmOverwrite; because the state is Login when a code is requested,
        /// the code screen treats the account as existing.
        /// </summary>
        private void SetupLoginViewState()
        {
            var viewItems = CreatePageView(
                title: AuthenticationResources.LoginTitle,
                body: AuthenticationResources.LoginBodyText,
                inputFields: new []
                {
                    CreateLoginPasswordInputField(),
                    CreatePasswordForgetButton()
                },
                buttonPositive: new Button(AuthenticationResources.LoginLoginButtonCaption, () =>
                {
                    AnalyticsLogger.LogButtonTap("login");
                    Login();
                })
            );
            DataSource.UpdateView(viewItems);
        }

        /// <summary>
        /// Only a field built with an error gets a callback, which replaces it with an error-free
        /// copy on the first edit.
        /// </summary>
        private ViewItem CreateLoginPasswordInputField(string password = null, string errorText = null)
        {
            return new ViewItem(ViewTypes.InputFieldWithIcon, new InputFieldWithIcon(
                        emptyText: string.Empty,
                        initialText: password,
                        icon: "baseline_lock_black_24",
                        inputFieldType: InputFieldType.Secret,
                        placeholder: AuthenticationResources.LoginPasswordPlaceholder,
                        errorText: errorText,
                        updatedCallback: errorText != null ? p => {
                            DataSource?.UpdateViewItem(CreateLoginPasswordInputField(p));
                        } : null,
                        style: SelmeTiaTextStyle.InputFieldStyle()),
                id: PasswordIdentifier);
        }

        #endregion

        #region Pulling

        /// <summary>
        /// Keeps the screen on for the whole pull and registers with DatabaseManager so the sync
        /// callbacks below update this page.
        /// </summary>
        private void SetupPullingViewState()
        {
            ViewDelegate?.KeepScreenOn(true);
            
            var viewItems = CreatePageView(
                title: AuthenticationResources.PullingTitle,
                body: AuthenticationResources.PullingMessage,
                inputFields: new[]
                {
                    CreateProgressView()
                }
            );
            DataSource.UpdateView(viewItems);
            DatabaseManager.SyncingUpdateListeners += this;
        }

        /// <summary>
        /// Determinate bar with progress from 0 to 1; the fixed id "pullingInfo" lets each update
        /// replace the same item.
        /// </summary>
        private static ViewItem CreateProgressView(double progress = 0)
        {
            return new ViewItem(ViewTypes.ProgressBar, new Progress(Progress.ProgressType.Determinate, progress, color: SelmeTiaColor.White), id: "pullingInfo");
        }

        /// <summary>
        /// Building this item starts the finishing work as a side effect; the returned
        /// indeterminate bar, with the same id, replaces the determinate one.
        /// </summary>
        private ViewItem CreateFinishingProgressView()
        {
            // Run the history updater and the reschedule in sequence.
            var historyUpdater = Task.Run(async () =>
                {
                    // Waits 500 ms, updates the intake history and reschedules notifications, in
                    // that order, before choosing the next state.
                    await Task.Delay(500);
                    await IntakeHistoryController.UpdateHistory();
                    NotificationController.Reschedule(ScheduleType.All, AlarmScheduleReason.BackupRetrieved);
                })
                .ContinueOnSameThread(t =>
                {
                    // On iOS, when alarm notification permission is NotSet or NotRequested, the
                    // Summary screen asks for it first; otherwise the flow completes directly.
                    if (_deviceInfo.Platform == Platform.iOS &&
                        (ViewDelegate.HasPermission(PermissionType.AlarmNotification) == PermissionStatus.NotSet ||
                         ViewDelegate.HasPermission(PermissionType.AlarmNotification) ==
                         PermissionStatus.NotRequested))
                    {
                        ViewState = ViewState.Summary;
                        return;
                    }

                    ViewState = ViewState.Completed;
                });
            
            return new ViewItem(ViewTypes.ProgressBar,
                new Progress(Progress.ProgressType.Indeterminate, 1, color: SelmeTiaColor.White),
                "pullingInfo");
        }

        public void SyncStarted()
        {

        }

        /// <summary>
        /// Progress is the share of operations done; for example, 25 of 100 gives 0.25.
        /// </summary>
        public void SyncProgressUpdated(long currentOperation, long totalOperations)
        {
            DataSource?.UpdateViewItem(CreateProgressView((currentOperation / (double)totalOperations)));
        }

        public void SyncCompleted()
        {
            // Unregisters first so no later progress update overwrites the finishing bar, then
            // releases the keep-screen-on request.
            DatabaseManager.SyncingUpdateListeners -= this;
            DataSource?.UpdateViewItem(CreateFinishingProgressView());
            ViewDelegate?.KeepScreenOn(false);
        }

        public Task<bool> SyncFailed(List<string> failedTables)
        {
            // Returns a completed true result without looking at the failed tables.
            return Task.FromResult(true);
        }

        #endregion

        #region UI Helpers

        /// <summary>
        /// Common page layout: spacer, optional header, body text, optional inputs, spacer, then a
        /// button bar only when a positive button is given. A negative button without a positive
        /// one is not shown.
        /// </summary>
        private List<ViewItem> CreatePageView(string title, string body, ViewItem[] inputFields = null, Button buttonPositive = null, Button buttonNegative = null)
        {
            var viewItems = new List<ViewItem>{ CreateRelativeSpacer() };
            viewItems.AddRange(CreateHeaderViewItem(title));
            viewItems.Add(CreateBodyViewItem(body));
            if (inputFields != null)
            {
                viewItems.AddRange(inputFields);
            }
            viewItems.AddRange(new[] { CreateRelativeSpacer() });
            if (buttonPositive != null)
            {
                viewItems.Add(CreateButtonBar(buttonPositive, buttonNegative));
            }
            return viewItems;
        }

        private ViewItem CreateRelativeSpacer(int space = 1)
        {
            return new ViewItem(ViewTypes.Spacer, new Spacer(space, 0));
        }

        private List<ViewItem> CreateHeaderViewItem(string text)
        {
            // On iOS a header that matches the screen title is left out, so the text appears only
            // once.
            if (_deviceInfo.Platform == Platform.iOS && text.Equals(ViewDelegate.ScreenTitle))
            {
                return new List<ViewItem>();
            }
            var headerStyle = SelmeTiaTextStyle.HeaderStyle();
            return new List<ViewItem>
            {
                new ViewItem(ViewTypes.Text, new Text(text, headerStyle))
            };
        }
        
        private ViewItem CreateBodyViewItem(string text)
        {
            return new ViewItem(ViewTypes.Text, new Text(text, new SelmeTiaTextStyle { Alignment = SelmeTiaTextStyle.TextAlignment.Center, Color = SelmeTiaColor.White}));
        }

        private ViewItem CreateButtonBar(Button positive, Button negative = null)
        {
            // Without a negative button an empty spacer fills its slot, so the bar always holds
            // two items.
            var negativeViewItem = negative != null ? new ViewItem(ViewTypes.ButtonTertiaryInverted, negative) : new ViewItem(ViewTypes.Spacer, new Spacer(0, 0));
            return new ViewItem(ViewTypes.ViewBar, new VerticalBar(new[] { negativeViewItem, new ViewItem(ViewTypes.ButtonSecondary, positive) }));
        }
        #endregion
    }
}
