/*
 * Builds the order confirmation screen. It inflates the confirmation layout, looks up its views
 * and the hosting activity, and wires the send button so that a tap opens a web page with the
 * third-party privacy statement under a share-consent title. The button is then tinted with the
 * primary color. Two private helpers append a bolded value after a line break to an HTML string
 * and skip empty values.
 */
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Helpers;
using System;

namespace SelmeTia.Droid.Components.Pharmacy.Order
{
    public class CustomOrderConfirmFragment : Fragment
    {
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View v = inflater.Inflate(Resource.Layout.bestelling_confirm, container, false);

            TextView nawView = v.FindViewById<TextView>(Resource.Id.information);
            TextView arrangementsView = v.FindViewById<TextView>(Resource.Id.arrangements);
            ListView medicinesListView = v.FindViewById<ListView>(Resource.Id.medicijnen);

            // The direct cast needs the fragment to be hosted by a CustomOrderActivity; any other
            // host throws InvalidCastException while the view is created.
            CustomOrderActivity orderActivity = (CustomOrderActivity)Activity;

            // Klik actie voor het doorsturen van gegevens
            Button btn_send_order = v.FindViewById<Button>(Resource.Id.send_order);

            btn_send_order.Click += (a, b) =>
            {
                // Toon privacy aan de gebruiker
                var intent = WebActivity.NewIntent(Context, GetString(Resource.String.okay_share), Constants.UrlPrivacyThirdParty);

                StartActivity(intent);
            };

            BitmapHelpers.ColorButtonDrawables(Context, btn_send_order, Resource.Color.colorPrimary);

            return v;
        }

        /// <summary>
        /// Resolves the string resource and adds a trailing space, so the label and the bold value
        /// are separated in the output.
        /// </summary>
        private void AddValue(ref string targetString, int key, string value)
        {
            AddValue(ref targetString, GetString(key) + " ", value);
        }

        /// <summary>
        /// ResourceHelper.AddBreakLineHtml handles the line break first, then the label and the
        /// value wrapped in &lt;b&gt; tags are appended. A null or empty value returns early, which
        /// leaves targetString untouched, with no dangling label and no extra break.
        /// </summary>
        private void AddValue(ref string targetString, string key, string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return;
            }

            ResourceHelper.AddBreakLineHtml(ref targetString, false);
            targetString = targetString + key + "<b>" + value + "</b>";
        }
    }
}
