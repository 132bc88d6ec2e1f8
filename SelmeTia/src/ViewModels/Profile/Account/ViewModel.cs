/*
 * Builds the account profile screen as a flat list of view items and keeps parts of it current.
 * WillAppear rebuilds the whole list through Reload and registers the instance for database sync
 * callbacks until WillDisappear removes it. Sync callbacks, the asynchronous account-info fetch
 * and photo changes then pass single rebuilt items to the data source, and those items carry the
 * same id constants as the rows they stand for. The account service's login state decides which
 * variant each row takes, and remote config flags add or hide the migration, export and
 * advertising rows. Row taps go through the router, open dialogs through the dialog handler, and
 * log analytics events.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using SelmeTia.Api;
using SelmeTia.Database;
using SelmeTia.DI;
using SelmeTia.LocalCodeDelegates;
using SelmeTia.Services;
using SelmeTia.Services.Account;
using SelmeTia.Util;
using SelmeTia.ViewModels.AbstractViewModels;
using SelmeTia.ViewModels.Interfaces;
using SelmeTia.ViewModels.PharmacyService;
using SelmeTia.ViewModels.ViewModelItems;
using SmartFormat;

namespace SelmeTia.ViewModels.Profile.Account
{
    /// <summary>
    /// Acts both as the profile list's view model and as a sync listener, so database sync results
    /// can refresh the backup row while the screen is shown.
    /// </summary>
    public class ViewModel : AbstractListViewModel, IDatabaseSyncingUpdateListener, IAccountViewModel
    {
        private readonly IAccountService _accountService;
        private readonly IPersonInformationService _personInformationService;

        /// <summary>
        /// Ids set on rows; the profile picture, forum and backup ids are the ones this class later
        /// reuses when it pushes single rebuilt items.
        /// </summary>
        public const string ProfilePictureViewId = "profilePicture";
        public const string MedicalDataViewId = "medicalData";
        public const string LabResultsViewId = "labResults";
        public const string MedicalComplaintsViewId = "medicalComplaints";
        public const string ForumEnrollmentViewId = "forum";
        public const string BackupStateViewId = "backupState";
        
        /// <summary>
        /// Logged out gives a button-style row whose tap explains that backup is off; logged in
        /// gives a subtitle row showing lastSyncDate, with null shown as an empty string. Both
        /// variants share BackupStateViewId, so a sync callback can swap one for the other.
        /// </summary>
        private ViewItem CreateBackupViewItem(bool isLoggedIn, String lastSyncDate)
        {
            if (!isLoggedIn)
            {
                return new ViewItem(ViewTypes.IconTextWithImageButton, new IconTextWithImageButton(
                    title: ProfileResources.Backup,
                    titleImageId: "baseline_cloud_upload_black_24",
                    rightImageId: "baseline_error_outline_black_24",
                    onButtonTap: ShowBackupOffDialog,
                    shouldShowIconButton: false),
                    id: BackupStateViewId);
            }

            return new ViewItem(ViewTypes.IconTextWithSubtitle, new IconTextWithSubTitle( 
                title: ProfileResources.Backup,
                titleImageId: "baseline_cloud_upload_black_24",
                subTitle: lastSyncDate ?? "",
                onTap: ShowBackupOnDialog,
                showChevron: true),
                id: BackupStateViewId);
        }

        /// <summary>
        /// Only the negative button acts, opening the backup path; the positive button just closes
        /// the dialog.
        /// </summary>
        private void ShowBackupOffDialog()
        {
            var dialog = new DialogModel(
                title: ProfileResources.BackupDialogTitle,
                message: ProfileResources.BackupDialogMessage,
                positiveButton: new DialogButton(ProfileResources.BackupDialogDismissButtonCaption),
                negativeButton: new DialogButton(ProfileResources.BackupDialogDoButtonCaption, () => Router?.OpenPath(PathOptions.Backup)),
                isCancelable: true);
            DialogHandler.ShowDialog(dialog);
        }

        private void ShowBackupOnDialog()
        {
            // Without a stored backup date the tap does nothing at all, even though the row is
            // shown.
            var date = LocalKeyValueStore.GetLastBackupDate();
            if (!date.HasValue) return;

            // The format gets two arguments: the readable date in lower case and the 24-hour time,
            // e.g. a backup at 14:05 passes "14:05" as the second argument.
            var dialog = new DialogModel(
                title: ProfileResources.BackupDialogOnTitle,
                message: String.Format(ProfileResources.BackupDialogOnMessage, date.Value.ToReadableString().ToLowerInvariant(), date.Value.ToString("HH:mm")),
                positiveButton: new DialogButton(ProfileResources.BackupDialogOnDismissButtonCaption),
                isCancelable: true);
            DialogHandler.ShowDialog(dialog);
        }

        /// <summary>
        /// Left empty, as are the progress updates; only completion and failure change what this
        /// screen shows.
        /// </summary>
        public void SyncStarted()
        {
        }

        public void SyncProgressUpdated(long currentOperation, long totalOperations)
        {
        }

        /// <summary>
        /// The logged-out backup row shows no date, so there is nothing to refresh until the user
        /// is logged in.
        /// </summary>
        public void SyncCompleted()
        {
            if (!_accountService.IsLoggedIn())
            {
                return;
            }
            DataSource?.UpdateViewItem(CreateBackupViewItem(true, LastSyncString));
        }

        /// <summary>
        /// Failure refreshes the row the same way as success, so the subtitle still shows the last
        /// successful backup date.
        /// </summary>
        public Task<bool> SyncFailed(List<string> failedTables)
        {
            if (_accountService.IsLoggedIn())
            {
                DataSource?.UpdateViewItem(CreateBackupViewItem(true, LastSyncString));
            }

            // Returns a task already completed with true, so whoever awaits it does not wait on
            // this screen.
            TaskCompletionSource<bool> completionSource = new TaskCompletionSource<bool>();
            completionSource.TrySetResult(true);
            return completionSource.Task;
        }

        /// <summary>
        /// Reads the stored date on each access; with no date it falls back to the fixed text,
        /// otherwise it joins the readable date, a space and HH:mm, e.g. a readable date followed
        /// by " 09:30".
        /// </summary>
        private string LastSyncString
        {
            get
            {
                var date = LocalKeyValueStore.GetLastBackupDate();
                var lastSyncDate = "De back-up is niet gesynchroniseerd";
                if (date.HasValue)
                {
                    lastSyncDate = date.Value.ToReadableString() + " " + date.Value.ToString("HH:mm");
                }
                return lastSyncDate;
            }
        }

        /// <summary>
        /// Returns whatever the global container registers for IAccountViewModel.
        /// </summary>
        public static IListViewModel Instance => DI.Container.GlobalLifetimeScope.Resolve<IAccountViewModel>();

        public ViewModel(IAccountService accountService, IPersonInformationService personInformationService)
        {
            _accountService = accountService;
            _personInformationService = personInformationService;
        }

        /// <summary>
        /// The base call comes first because it receives the data source, dialog handler and
        /// router, and Reload and the row builders use them.
        /// </summary>
        public override void WillAppear(IListViewDataSource dataSource, IViewDelegate viewDelegate, IDialogHandler dialogHandler, IRouter router)
        {
            base.WillAppear(dataSource, viewDelegate, dialogHandler, router);
            Reload();
            // Registered after the first Reload, so sync callbacks only ever update a list that
            // already exists.
            DatabaseManager.SyncingUpdateListeners += this;
            AnalyticsLogger.Log("profile_account_view");
        }

        public override void WillDisappear()
        {
            // Unregistered before the base teardown, so no sync callback lands on a screen that is
            // going away.
            DatabaseManager.SyncingUpdateListeners -= this;
            base.WillDisappear();
        }

        /// <summary>
        /// Row order is warning (logged out only), header, migrate section, generic section,
        /// account features, the more section, then an iOS-only spacer. The forum row is not part
        /// of this list; it only arrives later from FetchAccountInfo.
        /// </summary>
        private void Reload()
        {
            var isLoggedIn = _accountService.IsLoggedIn();
            var items = new List<ViewItem>();
            if (!isLoggedIn)
            {
                items.Add(CreateNotLoggedInWarning());
            }
            items.Add(CreateAccountHeader());
            items.AddRange(CreateMigrateSection());
            items.AddRange(CreateGenericSection());

            // The forum state is passed as false and the last sync text only when logged in; the
            // logged-out backup variant shows no date anyway.
            items.AddRange(CreateAccountFeaturesSection(isLoggedIn, false, isLoggedIn ? LastSyncString : null));
            items.AddRange(CreateMoreSection());

            if (MedApi.Platform == Api.Platform.iOS)
            {
                items.Add(new ViewItem(ViewTypes.Spacer, new Spacer(0, 16)));
            }

            DataSource?.UpdateView(items);

            // A logged-out user gets the static list only; logged in, the forum state is loaded
            // asynchronously afterwards.
            if (!isLoggedIn)
            {
                return;
            }

            FetchAccountInfo();
        }

        /// <summary>
        /// Asks the account service for account info and, once it arrives, rebuilds the forum row
        /// from its enrolment flag, always in the logged-in variant.
        /// </summary>
        private void FetchAccountInfo()
        {
            _accountService.GetAccountInfo().ContinueWith(t =>
            {
                // A null result leaves the list unchanged.
                if (t.Result != null)
                {
                    DataSource?.UpdateViewItem(CreateForumViewItem(true, t.Result.IsEnrolledForForum));
                }
            }, SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Current); // This should prevent eventual weird behavior when this is run on a thread without synchronization context.
        }

        private ViewItem CreateFarmacyServiceBanner()
        {
            return null;
        }

        /// <summary>
        /// Shown only while logged out; its link opens the login path.
        /// </summary>
        private ViewItem CreateNotLoggedInWarning()
        {
            return new ViewItem(ViewTypes.WarningBar, new WarningBar(
                imageName: "baseline_warning_black_24",
                title: "Let op, u bent nog niet ingelogd!",
                message: "U heeft nog geen SelmeTia account of bent niet ingelogd. Met een SelmeTia account kunt u nog meer uit SelmeTia halen zoals onder andere het veilig opslaan van uw gegevens in een back-up.",
                linkTitle: "Klik hier om in te loggen of een account aan te maken.",
                onTap: () => Router.OpenPath(PathOptions.AccountLogin), WarningBarStyle.Yellow));
        }

        /// <summary>
        /// Logged out gives the anonymous picture row, which opens login on tap. Logged in gives
        /// the user row with name, username, stored picture URI and the edit-photo dialog as tap
        /// action. A blank full name is replaced by a fixed literal. Both use ProfilePictureViewId,
        /// so photo changes can replace the header in place.
        /// </summary>
        private ViewItem CreateAccountHeader()
        {
            var isLoggedIn = _accountService.IsLoggedIn();
            var nameInfo = _personInformationService.GetNameInfo();
            var fullName = isLoggedIn ? (nameInfo.FullName.IsNullOrWhiteSpace() ? "Jij" : nameInfo.FullName) : null;
            var username = isLoggedIn ? _accountService.GetUsername() : null;
            var profilePictureUri = LocalKeyValueStore.GetProfilePictureUri();

            return !isLoggedIn ? new ViewItem(ViewTypes.AccountProfilePicture, AccountProfilePicture.ForAnonymous(()=> Router.OpenPath(PathOptions.AccountLogin)), ProfilePictureViewId) : new ViewItem(ViewTypes.AccountProfilePicture, AccountProfilePicture.ForUser(fullName, username, profilePictureUri, this.ShowEditPhotoDialog), ProfilePictureViewId);
        }

        private void ShowEditPhotoDialog()
        {
            // The remove option is offered only when a picture URI is stored.
            bool photoExists = LocalKeyValueStore.GetProfilePictureUri() != null;

            var buttons = new List<DialogButton>()
            {
                new DialogButton(ProfileResources.PhotoDialogTakePhoto, () =>
                {
                    AnalyticsLogger.Log("profile_picture_taken");
                    this.GetPhoto(newPhoto: true);
                }, "baseline_photo_camera_black_24"),
                new DialogButton(ProfileResources.PhotoDialogChoosePhoto, () =>
                {
                    AnalyticsLogger.Log("profile_picture_select");
                    this.GetPhoto(newPhoto: false);
                }, "baseline_image_black_24")
            };

            if (photoExists)
            {
                buttons.Add(new DialogButton(ProfileResources.PhotoDialogRemovePhoto, () =>
                {
                    AnalyticsLogger.Log("profile_picture_remove");
                    this.RemovePhoto();
                }, "baseline_delete_black_24"));
            }

            // The cancel caption is the positive button; the take, choose and remove actions are
            // passed as extra buttons.
            DialogModel dialog = new DialogModel(
                title: ProfileResources.PhotoDialogEditPhotoTitle,
                positiveButton: new DialogButton(caption: ProfileResources.PhotoDialogEditPhotoCancel),
                buttons: buttons.ToArray());
            DialogHandler.ShowDialog(dialog);
        }

        /// <summary>
        /// Opens the camera path or the local picture path and waits for the chosen picture's URI
        /// from the router task.
        /// </summary>
        private void GetPhoto(bool newPhoto)
        {
            this.Router.OpenPath(newPhoto ? PathOptions.CameraPicture : PathOptions.LocalPicture).ContinueWith(t =>
            {
                // A cancelled or faulted pick keeps the current photo untouched.
                if (t.Status != TaskStatus.RanToCompletion) { return; }
                // The old photo must be removed before the new URI is stored, because RemovePhoto
                // deletes whatever URI is stored at that moment and would otherwise delete the new
                // picture.
                this.RemovePhoto();
                LocalKeyValueStore.SetProfilePictureUri(t.Result);
                AnalyticsLogger.Log("profile_picture_added");
                DataSource?.UpdateViewItem(this.CreateAccountHeader());
            }, SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Current);
        }

        /// <summary>
        /// Does nothing when no URI is stored. Otherwise it asks the router to remove the picture,
        /// clears the stored URI and rebuilds the header.
        /// </summary>
        private void RemovePhoto()
        {
            String oldPictureUri = LocalKeyValueStore.GetProfilePictureUri();
            if(oldPictureUri != null)
            {
                String escapedUri = Uri.EscapeUriString(oldPictureUri);
                this.Router?.OpenUri($"{AppUri.EnumToPath(PathOptions.PicturesRemovePicture)}/{escapedUri}");
                LocalKeyValueStore.SetProfilePictureUri(null);
                DataSource?.UpdateViewItem(this.CreateAccountHeader());
            }
        }

        /// <summary>
        /// Shows a progress dialog, loads the data and waits for Generate, which returns an error
        /// text or null. The progress dialog is dismissed before either outcome, so the error
        /// dialog never sits under it. A generation error stops the flow; otherwise a false result
        /// from Open shows a generic error.
        /// </summary>
        protected async void ExportButtonClicked()
        {
            this.DialogHandler.ShowProgressDialog("Kopie Wordt gemaakt, een ogenblikg geduld a.u.b");
            var exporter = new MedicalFileExporter();
            exporter.LoadData();
            var error = await exporter.Generate();
            await this.DialogHandler.DismissProgressDialog();
            if (error != null)
            {
                this.ShowErrorDialog(error);
                return;
            }
            if(!await exporter.Open())
            {
                this.ShowErrorDialog($"Oeps! Er ging iets mis! (opening the file)");
            }
        }

        /// <summary>
        /// Used by the export flow only; it reuses the backup dialog's dismiss caption.
        /// </summary>
        private void ShowErrorDialog(String error)
        {
            var dialog = new DialogModel(
                title: "Kopie Medisch Dossier",
                message: error,
                positiveButton: new DialogButton(ProfileResources.BackupDialogOnDismissButtonCaption),
                isCancelable: true);
            DialogHandler.ShowDialog(dialog);
        }

        /// <summary>
        /// The explanation row is always present. The migration and export rows each appear when
        /// their own flag is on, or whenever the config group is null or empty, so an empty group
        /// shows both regardless of the flags.
        /// </summary>
        private List<ViewItem> CreateMigrateSection()
        {
            List<ViewItem> viewItems = new List<ViewItem>();
            viewItems.Add(new ViewItem(
                type: ViewTypes.ListHeader,
                model: new Text($"Overstappen naar de nieuwe SelmeTia", null)
            ));
            viewItems.Add(new ViewItem(ViewTypes.IconText, new IconText("Uitleg over nieuwe App", "baseline_live_help_black_24",
                () =>
                {
                    Router?.OpenUri(
                        "https://vendor.example/overstappen-naar-de-nieuwe-app?utm_source=v1");
                    AnalyticsLogger.Log("profile_explanation_v2_clicked");
                })));
            if (SharedFirebaseConfigService.Instance.IsMigrationEnabled() || SharedFirebaseConfigService.Instance.getGroup.IsNullOrEmpty())
            {
                viewItems.Add(new ViewItem(ViewTypes.IconText, new IconText("Data overzetten naar nieuwe App", "baseline_settings_black_24",
                    () =>
                    {
                        AnalyticsLogger.Log("app_migration_faq_clicked", new Dictionary<string, string>()
                        {
                            ["location"] = "profiel"
                        });
                        Router?.OpenUri(" https://vendor.example/overstappen-naar-de-nieuwe-app?utm_source=v1");
                        AnalyticsLogger.Log("profile_explanation_migration_clicked");
                    })));
            }

            if (SharedFirebaseConfigService.Instance.IsExportEnabled() || SharedFirebaseConfigService.Instance.getGroup.IsNullOrEmpty())
            {
                viewItems.Add(new ViewItem(ViewTypes.IconText, new IconText("Maak PDF kopie van uw dossier", "baseline_book_black_24",
                    () =>
                    {
                        // ExportButtonClicked runs synchronously up to its first pending await, so
                        // this event is logged after the progress dialog appears and the data
                        // loads, not after the export finishes.
                        ExportButtonClicked();
                        AnalyticsLogger.Log("profile_export_pdf_clicked");
                    })));
            }
            return viewItems;
        }

        /// <summary>
        /// A header and four fixed rows that do not depend on login state; the generic data row
        /// carries no id, the other three use their constants.
        /// </summary>
        private List<ViewItem> CreateGenericSection()
        {
            return new List<ViewItem>
            {
                new ViewItem(
                    type: ViewTypes.ListHeader,
                    model: new Text($"{ProfileResources.GenericDataTitle}", null),
                    id: null
                ),
                
                new ViewItem(type: ViewTypes.IconText, model: new IconText(title: ProfileResources.GenericData,
                    titleImageId: "baseline_person_black_24",
                    onTap: () =>
                    {
                        AnalyticsLogger.Log("profile_data");
                        Router?.OpenPath(PathOptions.AccountGenericData);
                    })),
                new ViewItem(type: ViewTypes.IconText, model: new IconText(title: ProfileResources.MedicalData,
                        titleImageId: "baseline_favorite_black_24",
                        onTap: () =>
                        {
                            AnalyticsLogger.Log("profile_medical_data");
                            Router?.OpenPath(PathOptions.AccountMedicalData);
                        }), id: MedicalDataViewId),
                new ViewItem(type: ViewTypes.IconText, model: new IconText(title: ProfileResources.LabResults, titleImageId: "beaker_24", onTap: () =>
                {
                    AnalyticsLogger.Log("profile_lab_values");
                    Router?.OpenPath(PathOptions.AccountLabResults);
                }), id: LabResultsViewId),
                new ViewItem(type: ViewTypes.IconText,
                    model: new IconText(title: ProfileResources.MedicalComplaints,
                        titleImageId: "baseline_poll_black_24",
                        onTap: () =>
                        {
                            AnalyticsLogger.Log("profile_complaints");
                            Router?.OpenPath(PathOptions.AccountMedicalComplaints);
                        }), id: MedicalComplaintsViewId),
   
            };
        }

        /// <summary>
        /// Holds the change-password row when logged in and is empty otherwise.
        /// </summary>
        private List<ViewItem> CreateMoreSection()
        {
            var viewItems = new List<ViewItem>();
            if (_accountService.IsLoggedIn())
            {
                viewItems.Add(new ViewItem(type: ViewTypes.IconText, model: new IconText(title: ProfileResources.ChangePassword,
                    titleImageId: "baseline_settings_black_24",
                    onTap: () =>
                    {
                        AnalyticsLogger.Log("profile_change_password");
                        Router.OpenPath(PathOptions.AccountChangePassword);
                    })));
            }
            return viewItems;
        }

        /// <summary>
        /// Always starts with a header and the backup row. The pharmacy order row is added on
        /// Android only, and the advertising row only when the config enables advertising for the
        /// "profilefragment" key.
        /// </summary>
        private List<ViewItem> CreateAccountFeaturesSection(bool isLoggedIn, bool? isSubscribedToForum, string lastSyncDate)
        {
            var viewItems = new List<ViewItem>
            {
                new ViewItem(
                    type: ViewTypes.ListHeader,
                    model: new Text($"{ProfileResources.AccountFeaturesTitle}", null),
                    id: null
                ),
                CreateBackupViewItem(isLoggedIn, lastSyncDate),
            };
            if (MedApi.Platform == Platform.Android)
            {
                viewItems.Add(this.CreatePharmacyOrderViewItem(isLoggedIn));
            }
            if (SharedFirebaseConfigService.Instance.IsAdvertisingEnabled("profilefragment"))
            {
                viewItems.Add(new ViewItem(ViewTypes.IconText, new IconText("SelmeTia Apotheek", "selmetia_logo_white_96",
                        () =>
                        {
                            AnalyticsLogger.Log("pharmacy_service_advert_clicked", new Dictionary<string, string>()
                            {
                                ["location"] = "profiel"
                            });
                            // The landing page URL is generated by the config service for the
                            // "profile" location at tap time.
                            Router?.OpenUri(SharedFirebaseConfigService.Instance.GenerateLandingPageUrl("profile"));
                        })));
            }

            return viewItems;

        }

        /// <summary>
        /// Four outcomes: logged out gives a row whose tap shows the login dialog; an unknown state
        /// (null) gives a row whose tap shows the unknown dialog; false gives an error-icon row
        /// whose tap offers subscribing; true gives a plain row that opens the forum. All share
        /// ForumEnrollmentViewId. E.g. account info with IsEnrolledForForum false yields the
        /// error-icon subscribe row.
        /// </summary>
        private ViewItem CreateForumViewItem(bool isLoggedIn, bool? isSubscribedToForum)
        {
            if (!isLoggedIn)
            {
                return new ViewItem(ViewTypes.IconTextWithImageButton, new IconTextWithImageButton(
                    title: ProfileResources.CommunityForum,
                    titleImageId: "baseline_web_asset_black_24",
                    rightImageId: "baseline_sync_disabled_black_24",
                    onButtonTap: () =>
                    {
                        AnalyticsLogger.Log("profile_forum_click_login");
                        ShowForumDialogLogin();
                    },
                    shouldShowIconButton: false),
                    id: ForumEnrollmentViewId);
            }

            if (isSubscribedToForum == null)
            {
                return new ViewItem(ViewTypes.IconTextWithImageButton, new IconTextWithImageButton(
                    title: ProfileResources.CommunityForum,
                    titleImageId: "baseline_web_asset_black_24",
                    rightImageId: "baseline_sync_disabled_black_24",
                    onButtonTap: this.ShowForumDialogUnknown,
                    shouldShowIconButton: false),
                    id: ForumEnrollmentViewId);
            }
            if (!isSubscribedToForum.Value)
            {
                return new ViewItem(ViewTypes.IconTextWithImageButton, new IconTextWithImageButton(
                    title: ProfileResources.CommunityForum,
                    titleImageId: "baseline_web_asset_black_24",
                    rightImageId: "baseline_error_outline_black_24",
                    onButtonTap: () =>
                    {
                        AnalyticsLogger.Log("profile_forum_click_subscribe");
                        ShowForumDialogSubscribe();
                    },
                    shouldShowIconButton: false),
                    id: ForumEnrollmentViewId);
            }
            return new ViewItem(type: ViewTypes.IconText, model: new IconText(title: ProfileResources.CommunityForum,
                titleImageId: "baseline_web_asset_black_24",
                onTap: () =>
                {
                    AnalyticsLogger.Log("profile_forum_click");
                    Router?.OpenUri("http://forum.vendor-site.example");
                }), id: ForumEnrollmentViewId);

        }

        /// <summary>
        /// Its negative button opens the backup path, as in ShowBackupOffDialog.
        /// </summary>
        private void ShowForumDialogLogin()
        {
            var dialog = new DialogModel(
                title: ProfileResources.ForumDialogTitle,
                message: ProfileResources.ForumDialogMessage,
                positiveButton: new DialogButton(ProfileResources.ForumDialogDismissButtonCaption),
                negativeButton: new DialogButton(ProfileResources.ForumDialogDoButtonCaption, () => Router?.OpenPath(PathOptions.Backup)),
                isCancelable: true);
            DialogHandler.ShowDialog(dialog);
        }
        
        private void ShowForumDialogSubscribe()
        {
            var dialog = new DialogModel(
                title: ProfileResources.ForumDialogSubscribeTitle,
                message: ProfileResources.ForumDialogSubscribeMessage,
                positiveButton: new DialogButton(ProfileResources.ForumDialogSubscribeDismissButtonCaption),
                negativeButton: new DialogButton(ProfileResources.ForumDialogSubscribeDoButtonCaption, () =>
                    {
                        // The negative button builds a mailto link whose body is formatted with
                        // the full name first and the username second. Only the body is escaped
                        // with EscapeDataString, e.g. a space becomes "%20"; the subject is
                        // appended as it stands.
                        var email = "forum@vendor-site.example";
                        var subject = ProfileResources.ForumEmailSubject;
                        var name = _accountService.GetUsername();
                        var fullName = _personInformationService.GetNameInfo().FullName;
                        var body = String.Format(ProfileResources.ForumEmailBody, fullName, name);
                        Router?.OpenUri("mailto:" + email + "?subject=" + subject + "&body=" + Uri.EscapeDataString(body));
                    }
                ),
                isCancelable: true);
            DialogHandler.ShowDialog(dialog);
        }
        
        /// <summary>
        /// Offers only a dismiss button.
        /// </summary>
        private void ShowForumDialogUnknown()
        {
            var dialog = new DialogModel(
                title: ProfileResources.ForumDialogUnknownTitle,
                message: ProfileResources.ForumDialogUnknownMessage,
                positiveButton: new DialogButton(ProfileResources.ForumDialogUnknownDismissButtonCaption),
                isCancelable: true);
            DialogHandler.ShowDialog(dialog);
        }

        /// <summary>
        /// Logged out gives an error-icon row whose tap explains pharmacy orders; logged in gives a
        /// plain row that opens the new order path. Neither variant carries an id.
        /// </summary>
        private ViewItem CreatePharmacyOrderViewItem(bool isLoggedIn)
        {
            if (!isLoggedIn)
            {
                return new ViewItem(ViewTypes.IconTextWithImageButton, new IconTextWithImageButton(
                    title: ProfileResources.PharmacyOrders,
                    titleImageId: "baseline_local_hospital_black_24",
                    rightImageId: "baseline_error_outline_black_24",
                    onButtonTap: this.ShowPharmacyOrderDialog,
                    shouldShowIconButton: false)
                , null);
            }

            return new ViewItem(type: ViewTypes.IconText, model: new IconText(title: ProfileResources.PharmacyOrders,
                titleImageId: "baseline_local_hospital_black_24",
                onTap: () =>
                {
                    Router?.OpenPath(PathOptions.PharmacyNewOrder);
                }));

        }


        /// <summary>
        /// As in the other explanation dialogs, only the negative button acts, opening the backup
        /// path.
        /// </summary>
        private void ShowPharmacyOrderDialog()
        {
            var dialog = new DialogModel(
                title: ProfileResources.PharmacyOrderDialogTitle,
                message: ProfileResources.PharmacyOrderDialogMessage,
                positiveButton: new DialogButton(ProfileResources.PharmacyOrderDialogDismissButtonCaption),
                negativeButton: new DialogButton(ProfileResources.PharmacyOrderDialogDoButtonCaption, () => Router?.OpenPath(PathOptions.Backup)),
                isCancelable: true);
            DialogHandler.ShowDialog(dialog);
        }
    }
}
