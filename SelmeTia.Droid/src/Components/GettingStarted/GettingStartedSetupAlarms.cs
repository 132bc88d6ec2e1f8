/*
 * Shows the alarm setup step of onboarding and forwards a tap on its agree button to the host
 * activity, which is captured while attached if it implements the nested interface.
 */
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;

namespace SelmeTia.Droid.Components.GettingStarted
{
    public class GettingStartedSetupAlarms : Fragment
    {
        public interface IFragmentInterface
        {
            void SetupAlarms();
        }

        private IFragmentInterface _listener;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_gettingstarted_setup_alarms, container, false);

            view.FindViewById(Resource.Id.btn_agree).Click += (sender, args) =>
            {
                // Does nothing when no implementing host is attached, because the listener is null
                // then.
                _listener?.SetupAlarms();
            };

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
