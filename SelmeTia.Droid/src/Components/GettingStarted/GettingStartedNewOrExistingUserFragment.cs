/*
 * Shows the onboarding choice screen: it logs analytics when the view is built and wires one
 * button that opens a fixed web page in the system-preferred browser. The hosting activity becomes
 * the listener while attached, if it implements the nested interface, and is dropped on detach.
 */
using System;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using SelmeTia.Util;
using Xamarin.Essentials;

namespace SelmeTia.Droid.Components.GettingStarted
{
    public class GettingStartedNewOrExistingUserFragment : Fragment
    {
        public interface IFragmentInterface
        {
            void NewUser();

            void ExistingUser();
        }

        private IFragmentInterface _listener;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            AnalyticsLogger.OnboardingBLOCKEDView();
            var migrateUrl = "https://www.pillcare.example/overstappen-naar-de-nieuwe-app/?utm_source=app_v1&utm_medium=app&utm_campaign=migrationUrl";

            var view = inflater.Inflate(Resource.Layout.fragment_gettingstarted_newexistinguser, container, false);
            AnalyticsLogger.Log("onboarding_new_or_existing");
            
            // The handler is async so the browser launch does not block the UI thread. Any
            // exception from the launch is caught and discarded, which leaves the screen
            // unchanged.
            view.FindViewById(Resource.Id.btn_new_user).Click += async(sender, args) =>
            {
                AnalyticsLogger.Log("onboarding_btn_new_user");
                try
                {
                    await Browser.OpenAsync(migrateUrl, BrowserLaunchMode.SystemPreferred);
                }
                catch (Exception)
                {
                    
                }
            };
            return view;
        }

        public override void OnAttach(Android.Content.Context context)
        {
            base.OnAttach(context);
            // The as cast leaves the listener null when the host does not implement the interface.
            _listener = context as IFragmentInterface;
        }

        public override void OnDetach()
        {
            _listener = null;
            base.OnDetach();
        }
    }
}
