/*
 * Carries out requested actions and reports back through callbacks. The actions are switching
 * alarm notifications for every intake, turning a content module on or off by its public name,
 * selecting a pharmacy by guid, and running a full sync or a migration check with progress. For
 * progress, a private listener is added to a static listener list on DatabaseManager or
 * AzureMigration just before the awaited work and removed after it. The listener's counts are
 * turned into a fraction from 0 to 1.
 */
using SelmeTia.Models.UserDB;
using SelmeTia.Models.UserDB.PersonalInfo;
using SelmeTia.Database;
using SelmeTia.Database.CloudSyncMigration;

using SelmeTia.Models;
using SelmeTia.Services;
using SelmeTia.State;
using SelmeTia.Api;
using SelmeTia.Util;
using SelmeTia.State.Database;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

namespace SelmeTia.Controllers
{
    public class UriController
    {
        public delegate void OpenModule(ContentModule module);
        /// <summary>
        /// Receives whether progress is shown, a fraction that the shown callers keep between 0 and
        /// 1, and the text to display.
        /// </summary>
        public delegate void UpdateProgressDelegate(bool hasProgress, float progress, string message);

        public UriController() { }

        /// <summary>
        /// Every intake is saved before showIntakes runs, so the callback sees the updated flags.
        /// </summary>
        public static void TurnOnAlarmNotifications(Action showIntakes = null)
        {
            foreach (var intake in Intake.GetAll())
            {
                intake.NotificationsEnabled = true;
                intake.Save();
            }

            showIntakes?.Invoke();
        }

        public static void TurnOffAlarmNotifications(Action showIntakes = null)
        {
            foreach (var intake in Intake.GetAll())
            {
                intake.NotificationsEnabled = false;
                intake.Save();
            }

            showIntakes?.Invoke();
        }

        public static void TurnOnModule(string moduleName, OpenModule openModulePage)
        {
            SetModule(true, moduleName, openModulePage);
        }

        public static void TurnOffModule(string moduleName, OpenModule openModulePage)
        {
            SetModule(false, moduleName, openModulePage);
        }

        private static void SetModule(bool isOn, string moduleName, OpenModule openModulePage) 
        {
            // An unknown public name ends the call silently, with nothing saved and openModulePage
            // not invoked.
            var module = ContentModule.GetModuleFromPublicName(moduleName);

            if (module == null)
                return;

            module.IsOn = isOn;
            module.Save();

            openModulePage?.Invoke(module);
        }

        public static async Task SetPharmacy(string guid, Action pharmacySet, Action openPharmacyPage, Action failedGetPharmacy)
        {
            // If the guid is already the selected pharmacy, nothing is fetched and pharmacySet
            // runs at once.
            if(PersonalInfo.Instance.SelectedPharmacy?.Guid == guid)
            {
                pharmacySet?.Invoke();
                return;
            }

            Pharmacy pharmacy = null;

            // A failed fetch is logged and reported through failedGetPharmacy, and the pharmacy is
            // left unchanged.
            try
            {
                pharmacy = await MedApi.Instance().GetPharmacy(guid);    
            }
            catch(Exception e)
            {
                Logger.Log(e);
                failedGetPharmacy?.Invoke();
                return;
            }
            
            // The last argument turns any failed service load into failedGetPharmacy, whatever the
            // status code.
            await PharmacyController.LoadTemporaryServices(guid, async (visibleServices, enabledServices, allServices) =>
            {
                // If any visible service is not always on, the pharmacy page opens instead and the
                // pharmacy is not set here. Otherwise, including when no service is visible, the
                // fetched pharmacy is set directly.
                foreach (var service in visibleServices)
                {
                    if (!service.AlwaysOn)
                    {
                        openPharmacyPage?.Invoke();
                        return;
                    }
                }

                try
                {
                    await PharmacyController.SetNewPharmacy(pharmacy);
                    pharmacySet?.Invoke();
                }
                catch
                {
                    failedGetPharmacy?.Invoke();
                }
            }, (statusCode => { failedGetPharmacy?.Invoke(); }));
        }
        
        public static void InsertDashboardCard(string guid)
        {
        }
        

        public static async Task TriggerSharedOption(string option, Dictionary<string, string> query, UpdateProgressDelegate updateProgress)
        {
            var hasProgress = false;
            // Any option other than the two below does nothing.
            switch (option)
            {
                case "pullall":
                    hasProgress = true;
                    updateProgress?.Invoke(hasProgress, 0, AppResources.LoadingIndicatorSynchronising);
                    void PullUpdatePercentageAction(float progress) => updateProgress(true, progress, AppResources.LoadingIndicatorSynchronising);
                    var pullUpdateListener = new PullUpdateListener(PullUpdatePercentageAction);
                    // The listener is added before SyncTables is awaited so that sync progress
                    // reaches updateProgress, and it is removed afterwards so later syncs no
                    // longer report here.
                    DatabaseManager.SyncingUpdateListeners += pullUpdateListener;
                    await DatabaseManager.SyncTables();
                    DatabaseManager.SyncingUpdateListeners -= pullUpdateListener;
                    updateProgress?.Invoke(hasProgress, 1, AppResources.LoadingIndicatorSyncCompleted);
                    break;
                
                case "checkazuremigration":
                    hasProgress = true;
                    updateProgress?.Invoke(hasProgress, 0, AppResources.AzureLoadingTitleCheckingMigration);

                    void UpdateMigrationProgressAction((int stepsCompleted, int totalSteps, int currentItem, int totalItems) update)
                    {
                        var (stepsCompleted, totalSteps, currentItem, totalItems) = update;
                        // Each step gets an equal share of the bar, and the current table fills
                        // its share by item count. With 4 steps, 1 done and item 30 of 60,
                        // progress is 0.25 + 0.5 × 0.25 = 0.375. A table with no items counts as 0
                        // within its step.
                        var stepWidth = (float)stepsCompleted / totalSteps;
                        var tableWidth = (float)1 / totalSteps;
                        var percentageCompleted = totalItems == 0 ? 0 : (float) currentItem / totalItems;
                        var totalWidth = stepWidth + percentageCompleted * tableWidth;
                        updateProgress?.Invoke(hasProgress, totalWidth, AppResources.AzureLoadingTitleCheckingMigration);
                    }

                    var checkMigrationListener = new MigrationUpdateListener(UpdateMigrationProgressAction);
                    AzureMigration.MigrationUpdateListeners += checkMigrationListener;
                    await DatabaseState.CheckMigrations();
                    AzureMigration.MigrationUpdateListeners -= checkMigrationListener;
                    updateProgress?.Invoke(hasProgress, 1, AppResources.AzureLoadingTitleCheckingMigrationCompleted);
                    break;
            }
        }

        /// <summary>
        /// Forwards only sync progress as a fraction. Start and completion are ignored, and
        /// SyncFailed answers false.
        /// </summary>
        private class PullUpdateListener : IDatabaseSyncingUpdateListener
        {
            private Action<float> UpdatePercentageAction;

            public PullUpdateListener(Action<float> updatePercentage)
            {
                UpdatePercentageAction = updatePercentage;
            }

            public void SyncCompleted()
            {
                
            }

            public Task<bool> SyncFailed(List<string> failedTables)
            {
                return Task.FromResult(false);
            }

            public void SyncProgressUpdated(long currentOperation, long totalOperations)
            {
                // Zero total operations gives 0 rather than dividing by zero, and 25 of 100 gives
                // 0.25.
                var percentageCompleted = totalOperations == 0 ? 0 : (float)currentOperation / totalOperations;
                UpdatePercentageAction?.Invoke(percentageCompleted);
            }

            public void SyncStarted()
            {
                
            }
        }

        /// <summary>
        /// Passes migration progress on unchanged as a tuple, with the current step in the
        /// stepsCompleted slot. Start and completion are ignored.
        /// </summary>
        private class MigrationUpdateListener : IMigrationUpdateListener
        {
            private Action<(int stepsCompleted, int totalSteps, int currentItem, int totalItems)> UpdateMigrationProgressAction;

            public MigrationUpdateListener(Action<(int stepsCompleted, int totalSteps, int currentItem, int totalItems)> updateMigrationProgress)
            {
                UpdateMigrationProgressAction = updateMigrationProgress;
            }
            
            public void MigrationStarted()
            {
                
            }

            public void MigrationCompleted()
            {
                
            }

            public void UpdateMigrationProgress(int currentStep, int totalSteps, int currentItem, int totalItems)
            {
                UpdateMigrationProgressAction?.Invoke((currentStep, totalSteps, currentItem, totalItems));
            }
        }
    }
}
