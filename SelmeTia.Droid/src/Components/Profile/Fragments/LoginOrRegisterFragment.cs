/*
 * Drives the login-or-register flow by handing itself to the authentication view model, and
 * supplies one-time codes read from SMS. ListenForOtp starts the SMS Retriever and returns a task.
 * SmsRetrieved completes that task when the static MySMSBroadcastReceiver event fires, and the
 * fragment only receives that event between OnResume and OnPause.
 */
using System.Threading.Tasks;
using Android.Gms.Auth.Api.Phone;
using Android.Gms.Tasks;
using Android.OS;
using SelmeTia.Droid.Components.Generic.Abstracts;
using SelmeTia.Droid.Components.More.AzureBackup;
using SelmeTia.ViewModels.Authentication;
using SelmeTia.ViewModels.Interfaces;

namespace SelmeTia.Droid.Components.Profile.Fragments
{
    public class LoginOrRegisterFragment : AbstractLinearViewFragment, IOtpReceiver, IOnSuccessListener, IOnFailureListener
    {
        private const string KeyAccountType = "AccountType";
        
        protected override ViewModels.Interfaces.IListViewModel ViewModel => ViewModels.Authentication.ViewModel.Instance;
        private IAuthenticationViewModel AuthenticationViewModel => ViewModel as IAuthenticationViewModel;
        
        private TaskCompletionSource<string> otpCompletionSource;
        
        public static LoginOrRegisterFragment NewInstance(AccountType type)
        {
            LoginOrRegisterFragment fragment = new LoginOrRegisterFragment {Arguments = new Bundle()};
            fragment.Arguments.PutInt(KeyAccountType, (int) type);
            return fragment;
        }

        public override void OnResume()
        {
            base.OnResume();
            MySMSBroadcastReceiver.SmsRetrieved += SmsRetrieved;
        }
        
        protected override void OnDatabaseConnected()
        {
            // Without arguments the flow defaults to Login; otherwise the int stored by
            // NewInstance is cast back to AccountType.
            AuthenticationViewModel.Type = Arguments == null ? AccountType.Login : (AccountType) Arguments.GetInt(KeyAccountType);

            // The fragment is passed five times, filling every role that WillAppear asks for.
            AuthenticationViewModel.WillAppear(this, this, this, this, this);
        }

        public override void OnPause()
        {
            // Unsubscribing from the static event here stops it from holding on to this fragment,
            // or completing a code, while the screen is paused.
            MySMSBroadcastReceiver.SmsRetrieved -= SmsRetrieved;
            ViewModel.WillDisappear();
            base.OnPause();
        }
        
        public Task<string> ListenForOtp()
        {
            // Each call replaces the completion source, so only the most recent request receives
            // the next SMS.
            otpCompletionSource = new TaskCompletionSource<string>();
            
            SmsRetrieverClient client = SmsRetriever.GetClient(Context);
            Android.Gms.Tasks.Task task = client.StartSmsRetriever();
            
            task.AddOnSuccessListener(this);
            task.AddOnFailureListener(this);
            
            return otpCompletionSource.Task;
        }
        
        void IOnSuccessListener.OnSuccess(Java.Lang.Object result)
        {
            //The SMS Retriever client is now listening for an incoming SMS
        }
        
        void IOnFailureListener.OnFailure(Java.Lang.Exception e)
        {
            // The SMS Retriever client failed to start listening for SMS messages due to an error.
        }
        
        private void SmsRetrieved(string sms)
        {
            // TrySetResult ignores later messages once the task has completed, and the null check
            // drops an SMS that arrives before ListenForOtp has been called.
            otpCompletionSource?.TrySetResult(sms);
        }
    }
}
