using System;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.Gms.Auth.Api.Phone;
using Android.Gms.Common.Apis;

namespace SelmeTia.Droid.Components.More.AzureBackup
{
    /// <summary>
    /// Receives the text the SMS retriever picked up while the login screen waits for its code, and hands the code in
    /// it (six digits) on to whoever listens.
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = true, Permission = "com.google.android.gms.auth.api.phone.permission.SEND")]
    [IntentFilter(new[] { SmsRetriever.SmsRetrievedAction })]
    public class MySMSBroadcastReceiver : BroadcastReceiver
    {
        // Static, because the system creates a new receiver for each broadcast. Listeners
        // subscribe here rather than to an instance.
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
            // Takes the first standalone run of exactly six digits. "Uw code is 123456" gives
            // "123456", while a seven-digit number doesn't match.
            var code = message == null ? null : Regex.Match(message, @"\b\d{6}\b");
            if (code != null && code.Success)
            {
                SmsRetrieved?.Invoke(code.Value);
            }
        }
    }
}
