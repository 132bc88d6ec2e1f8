/*
 * Adds a lock check on top of the state handling. Each resume asks SecurityHelper whether the app
 * must lock, locking it if so and otherwise marking it active, and each pause marks it inactive. A
 * result for pincode request code 801 marks the app active again when it is Ok and closes the
 * activity otherwise. Other request codes go to the base class, which still handles the lock
 * screen code.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Helpers;
using SelmeTia.State;
using SelmeTia.State.App;



namespace SelmeTia.Droid.Components.Generic.Activities
{
    public abstract class SelmeTiaSecureActivity : SelmeTiaAzureActivity
    {
        public static int RequestCodePincodeLockscreen = 801;



        private SecurityHelper _securityHelper;



        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Created in OnCreate, so OnResume and OnPause, which run later, always find it set.
            _securityHelper = new SecurityHelper();
        }



        protected override void OnResume()
        {
            base.OnResume();

            OpenApp();
        }



        protected override void OnPause()
        {
            CloseApp();

            base.OnPause();
        }



        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // if the pincode activity is opened, and it returns anything but success, close this activity
            if (requestCode == RequestCodePincodeLockscreen)
            {
                if (resultCode == Result.Ok)
                {
                    _securityHelper.SetActive(this);
                }
                else
                {
                    Finish();
                }

                return;
            }

            base.OnActivityResult(requestCode, resultCode, data);
        }



        private void OpenApp()
        {
            if (_securityHelper.HasToLock(this))
            {
                Logger.Log("locked");
                _securityHelper.Lock(this, false);
            }
            else
            {
                _securityHelper.SetActive(this);
            }
        }



        private void CloseApp()
        {
            _securityHelper.SetInactive(this);
        }
    }
}
