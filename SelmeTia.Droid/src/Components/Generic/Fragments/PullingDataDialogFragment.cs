/*
 * Non-cancelable dialog that shows database sync progress by listening to DatabaseManager as an
 * IDatabaseSyncingUpdateListener. OnCreateView registers the dialog as a listener, and the sync
 * callbacks move a 0 to 100 progress bar. SyncCompleted unregisters, waits two seconds, tells the
 * host BaseActivity the pull is done and dismisses the dialog. On failure it asks the user in an
 * alert whether to retry and hands that answer back as a Task<bool>.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using SelmeTia.Database;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.Generic.Adapters;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace SelmeTia.Droid.Components.Generic.Fragments
{
    public class PullingDataDialogFragment : DialogFragment, IDatabaseSyncingUpdateListener
    {
        ProgressBar pbPullingData;
        BaseActivity baseActivity = null;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.pulling_data_dialog_fragment, container);			

            view.FindViewById<TextView>(Resource.Id.tv_title);
            pbPullingData = view.FindViewById<ProgressBar>(Resource.Id.pb_pulling_data);
            // The bar is determinate so the percentages set by SyncProgressUpdated show as a
            // filling bar.
            pbPullingData.Indeterminate = false;

            // This blocks back and outside taps, so in this code the dialog closes only through
            // SyncCompleted.
            this.Cancelable = false;
			
            DatabaseManager.SyncingUpdateListeners += this;
            return view;
        }

        public override void OnAttach(Android.Content.Context context)
        {			
            // This is null when the host is not a BaseActivity, in which case SyncCompleted
            // dismisses without notifying anyone.
            baseActivity = context as BaseActivity;
            base.OnAttach(context);
        }

        public override void OnDetach()
        {
            baseActivity = null;
            base.OnDetach();
        }

        public void SyncStarted()
        {
            pbPullingData.Progress = 0;
        }

        public void SyncProgressUpdated(long currentOperation, long totalOperations)
        {
            // It multiplies before dividing so integer division keeps the percentage: 3 of 8
            // operations gives 300 / 8 = 37. totalOperations must be above zero.
            pbPullingData.Progress = (int)((currentOperation * 100) / totalOperations);
        }

        public async void SyncCompleted()
        {
            SelmeTia.Database.DatabaseManager.SyncingUpdateListeners -= this;
            // The listener is removed first, so no further updates reach the dialog during the
            // two-second pause.
            await Task.Delay(2000);
            // Activity is null once the dialog is detached, and then nothing is notified or
            // dismissed. DismissAllowingStateLoss lets the dismiss go through even after the host
            // has saved its state.
            Activity?.RunOnUiThread(() =>
            {
                baseActivity?.PullDataCompleted();
                DismissAllowingStateLoss();
            });
        }

        public Task<bool> SyncFailed(List<string> failedTables)
        {
            // The task completes only when a button is pressed, with true for retry and false for
            // contact. The alert cannot be cancelled, so one of the two must be chosen, and
            // TrySetResult ignores a second press.
            var tcs = new TaskCompletionSource<bool>();
            var ctw = new ContextThemeWrapper(Context, Resource.Style.AlertDialogCustom);

            Activity.RunOnUiThread(() =>
            {
                new AlertDialog.Builder(ctw)
                  .SetTitle("Er is iets mis gegaan")
                  .SetMessage(string.Format("Tijdens het synchroniseren lijkt er iets mis gegaan te zijn in {0} van de stappen.\nWilt u het opnieuw proberen?", failedTables.Count))
                  .SetPositiveButton("Opnieuw proberen", (senderAlert, args) => { tcs.TrySetResult(true); })
                  .SetNeutralButton("Contact opnemen", (senderAlert, args) => { tcs.TrySetResult(false); })
                  .SetCancelable(false)
                  .Create().Show();
            });

            return tcs.Task;
        }
    }
}
