/*
 * Listens for the install-referrer broadcast and, without reading the intent's contents, asks
 * InviteHelper to fetch and handle a pending Firebase dynamic link.
 */
using Android.App;
using Android.Content;
using SelmeTia.Droid.Helpers;


namespace SelmeTia.Droid.BroadcastReceivers
{
    [BroadcastReceiver(
     Name = "nl.gartaNia.selmeTia.InviteReceiver",
     Exported = true)]
    [IntentFilter(new[] {"com.android.vending.INSTALL_REFERRER" })]
    public class InviteReceiver : BroadcastReceiver
    {
        public static string FROM_PLAYSTORE = "FROM_PLAYSTORE";
        public override void OnReceive(Context context, Intent intent)
        {
            Logger.Log("InviteReceiver.OnReceive");
            
            InviteHelper.GetInstance().FetchAndHandleFirebaseDynamicLink();
        }
        
    }
}
