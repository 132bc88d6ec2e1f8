using System;
using Android.App;
using Android.Content;
using Android.Gms.Auth.Api.Phone;
using Android.Gms.Common.Apis;

namespace SelmeTia.Droid.Components.More.AzureBackup
{
    /// <summary>
    /// Receives the text the SMS retriever picked up while the login screen waits for its code, and hands it on to
    /// whoever listens.
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = true, Permission = "com.google.android.gms.auth.api.phone.permission.SEND")]
    [IntentFilter(new[] { SmsRetriever.SmsRetrievedAction })]
    public class MySMSBroadcastReceiver : BroadcastReceiver
    {
        public static event Action<string> SmsRetrieved;

        public override void OnReceive(Context context, Intent intent)
        {
            if (intent?.Action != SmsRetriever.SmsRetrievedAction || intent.Extras == null)
            {
                return;
            }

            var status = (Statuses)intent.Extras.Get(SmsRetriever.ExtraStatus);
            if (status == null || status.StatusCode != CommonStatusCodes.Success)
            {
                // Timeout: no text arrived within five minutes; the screen keeps its manual input.
                return;
            }

            var message = intent.Extras.GetString(SmsRetriever.ExtraSmsMessage);
            if (message != null)
            {
                SmsRetrieved?.Invoke(message);
            }
        }
    }
}
