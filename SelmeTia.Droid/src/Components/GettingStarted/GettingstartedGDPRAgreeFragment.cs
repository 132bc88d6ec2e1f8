/*
 * Shows the privacy consent step. The agree button stays disabled until the policy checkbox is
 * checked, and a fixed sentence carries two tappable phrases that open the privacy and terms pages
 * in a Custom Tab. NewInstance records in Arguments whether the user is existing, which picks the
 * description text or its centring. Checkbox changes, link taps and acceptance each log an
 * analytics event, and acceptance is forwarded to the host activity.
 */
using System;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Text;
using Android.Support.CustomTabs;
using Android.Text.Method;
using Android.Text.Style;
using SelmeTia.Droid.Helpers;
using SelmeTia.Util;
using Object = Java.Lang.Object;

namespace SelmeTia.Droid.Components.GettingStarted
{
    public class GettingstartedGDPRAgreeFragment : Fragment
    {
        public interface IFragmentInterface
        {
            void ConditionsAccepted();
        }

        IFragmentInterface listener;

        private const string KeyExistingUser = "existingUser";

        public static GettingstartedGDPRAgreeFragment NewInstance(bool existingUser)
        {
            GettingstartedGDPRAgreeFragment fragment = new GettingstartedGDPRAgreeFragment() { Arguments = new Bundle() };
            fragment.Arguments.PutBoolean(KeyExistingUser, existingUser);
            return fragment;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            AnalyticsLogger.OnboardingPermissionView();
            var view = inflater.Inflate(Resource.Layout.fragment_gettingstarted_gdpr, container, false);

            var btnAgree = view.FindViewById<Button>(Resource.Id.btn_agree);
            // Starts disabled so that acceptance is only possible after the checkbox is checked.
            // The CheckedChange handler below keeps the two in step.
            btnAgree.Enabled = false;

            btnAgree.Click += (sender, e) =>
            {
                AnalyticsLogger.OnboardingPermissionAccepted();
                listener?.ConditionsAccepted();
            };

            var cbPolicy = view.FindViewById<CheckBox>(Resource.Id.cb_policy);

            view.FindViewById(Resource.Id.button_combined).Click += (a, b) =>
            {
                // Flipping Checked raises CheckedChange, so a tap on the combined row also logs
                // the change and toggles the agree button.
                cbPolicy.Checked = !cbPolicy.Checked;
            };

            cbPolicy.CheckedChange += (sender, e) =>
            {
                if (e.IsChecked)
                {
                    AnalyticsLogger.OnboardingPermissionChecked();
                }
                else
                {
                    AnalyticsLogger.OnboardingPermissionUnchecked();
                }
                btnAgree.Enabled = e.IsChecked;
            };

            var description = view.FindViewById<TextView>(Resource.Id.title_gdpr_description);
            // Existing users get the changed-policy text. Otherwise the layout's own text stays
            // and is centred.
            if (Arguments.GetBoolean(KeyExistingUser))
            {
                description.Text = AppResources.PrivacyPolicyChanged2019;
            }
            else
            {
                description.Gravity = GravityFlags.CenterHorizontal | GravityFlags.CenterVertical;
            }

            var tvCombined = view.FindViewById<TextView>(Resource.Id.tv_combined_label);
            string text = "Ik ga akkoord met de Privacy Policy en Algemene Voorwaarden";

            SpannableString spannableString = new SpannableString(text);

            // The span bounds come from the same literal, so both phrases must stay in it word for
            // word, because IndexOf returns -1 for a missing phrase. Here s1 is 21 and f1 is 35,
            // then s2 is 39 and f2 is 59, the end of the text.
            int s1 = text.IndexOf("Privacy Policy");
            int f1 = s1 + "Privacy Policy".Length;

            int s2 = text.IndexOf("Algemene Voorwaarden");
            int f2 = s2 + "Algemene Voorwaarden".Length;

            spannableString.SetSpan(new PrivacyPolicySpan(), s1, f1,
                SpanTypes.ExclusiveExclusive);

            spannableString.SetSpan(new ConditionsSpan(), s2, f2,
                SpanTypes.ExclusiveExclusive);

            tvCombined.TextFormatted = spannableString;

            // Without LinkMovementMethod the TextView would not pass taps to the ClickableSpans.
            tvCombined.MovementMethod = new LinkMovementMethod();

            return view;
        }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
            // The listener is assigned only when the host implements the interface. Otherwise it
            // keeps its previous value.
            var holder = context as IFragmentInterface;
            if (holder != null)
            {
                listener = context as IFragmentInterface;
            }
        }

        public override void OnDetach()
        {
            listener = null;
            base.OnDetach();
        }

        public class PrivacyPolicySpan : ClickableSpan
        {
            public override void OnClick(View widget)
            {
                AnalyticsLogger.OnboardingPermissionShowPrivacy();
                StartUrl(widget.Context, "https://pillcare.example/privacy?utm_campaign=inapp&utm_medium=app&utm_source=app_v1");
            }
        }

        public class ConditionsSpan : ClickableSpan
        {
            public override void OnClick(View widget)
            {
                AnalyticsLogger.OnboardingPermissionShowTerms();
                StartUrl(widget.Context, "https://pillcare.example/disclaimer?utm_campaign=inapp&utm_medium=app&utm_source=app_v1");
            }
        }

        /// <summary>
        /// Both spans route here. The Custom Tab toolbar takes the app's primary colour, resolved
        /// from the context of the tapped view.
        /// </summary>
        private static void StartUrl(Context context, string url)
        {
            var intent = new CustomTabsIntent.Builder();
            intent.SetToolbarColor(ResourceHelper.GetColorInt(context, Resource.Color.primary));
            intent.Build().LaunchUrl(context, Android.Net.Uri.Parse(url));
        }
    }
}
