/*
 * Opens a URI string from a context or a fragment. Addresses that start with the app's own web
 * prefix open in the in-app WebActivity with the given title. Every other string becomes an
 * ACTION_VIEW intent, launched only when some installed activity can handle it. Both methods
 * return true when something was launched and false otherwise. The prefix tested in
 * StartActivityForResult is shorter, so it matches a wider range of addresses.
 */
using Android.Content;
using Android.Net;
using Android.Support.V4.App;
using SelmeTia.Droid.Components.Generic.Activities;

namespace SelmeTia.Droid.Helpers
{
    public static class AppUriHandler
    {
        public static bool StartActivity(Context context, string uriString, string title)
        {
            // A null uriString throws here, before any intent is built.
            if (uriString.StartsWith("https://selmetia-nu.example"))
            {
                var intent = WebActivity.NewIntent(context, title, uriString);
                context.StartActivity(intent);
                return true;
            }

            Intent i = new Intent();
            i.SetAction(Intent.ActionView);
            var uri = Android.Net.Uri.Parse(uriString);
            i.SetData(uri);
            // Checking ResolveActivity first turns an unhandled URI into a false result instead of
            // an ActivityNotFoundException.
            if (i.ResolveActivity(context.PackageManager) != null)
            {
                context.StartActivity(i);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The title is optional and is passed as null to WebActivity when omitted.
        /// </summary>
        public static bool StartActivityForResult(Fragment fragment, string uriString, int requestCode, string title = null)
        {
            if (uriString.StartsWith("https://selmetia-n"))
            {
                var intent = WebActivity.NewIntent(fragment.Context, title, uriString);
                fragment.StartActivityForResult(intent, requestCode);

                return true;
            }

            Intent i = new Intent();
            i.SetAction(Intent.ActionView);
            var uri = Android.Net.Uri.Parse(uriString);
            i.SetData(uri);
            // Uses the fragment's context for resolution. The result arrives in the fragment's
            // OnActivityResult under requestCode.
            if (i.ResolveActivity(fragment.Context.PackageManager) != null)
            {
                fragment.StartActivityForResult(i, requestCode);

                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
