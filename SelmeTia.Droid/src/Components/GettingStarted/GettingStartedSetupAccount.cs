/*
 * Presents the account setup step of onboarding. The agree and skip buttons each log their own
 * analytics event, then forward to the host activity through the nested interface. A remote config
 * flag can hide the skip button when the view is built.
 */
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using SelmeTia.Droid.Helpers;
using SelmeTia.Util;

namespace SelmeTia.Droid.Components.GettingStarted
{
    public class GettingStartedSetupAccount : Fragment
    {
        public interface IFragmentInterface
        {
            void SetupAccount();

            void SkipAccountSetup();
        }

        private IFragmentInterface _listener;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            AnalyticsLogger.OnboardingPermissionMakeAccountView();
            
            var view = inflater.Inflate(Resource.Layout.fragment_gettingstarted_setup_account, container, false);

            view.FindViewById(Resource.Id.btn_agree).Click += (sender, args) =>
            {
                AnalyticsLogger.OnboardingPermissionMakeAccountRegister();

                // Because of the null-conditional call, a tap does nothing when no host
                // implementing the interface is attached.
                _listener?.SetupAccount();
            };

            view.FindViewById(Resource.Id.btn_skip).Click += (sender, args) =>
            {
                AnalyticsLogger.OnboardingPermissionMakeAccountSkip();

                _listener?.SkipAccountSetup();
            };

            // Gone also frees the button's layout space. The flag is read only here, so a changed
            // value applies the next time this view is inflated.
            if (RemoteconfigHelper.GetBooleanConfig("onboarding_force_account"))
            {
                view.FindViewById(Resource.Id.btn_skip).Visibility = ViewStates.Gone;
            }

            return view;
        }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
            _listener = context as IFragmentInterface;
        }

        public override void OnDetach()
        {
            _listener = null;
            base.OnDetach();
        }
    }
}
