// Stands in for android.support.customtabs.CustomTabsIntent: opening a URL in the browser is a VIEW intent to another app.
using Android.Content;

namespace Android.Support.CustomTabs
{
    public sealed partial class CustomTabsIntent : Java.Lang.Object
    {
        public const string ExtraToolbarColor = "android.support.customtabs.extra.TOOLBAR_COLOR";
        public const string ExtraSession = "android.support.customtabs.extra.SESSION";

        CustomTabsIntent(Intent intent)
        {
            Intent = intent;
        }

        public Intent Intent { get; }

        public void LaunchUrl(Context context, Android.Net.Uri url)
        {
            Intent.SetData(url);
            context.StartActivity(Intent);
        }

        public sealed partial class Builder : Java.Lang.Object
        {
            readonly Intent intent = new Intent(Intent.ActionView);

            public Builder()
            {
                intent.PutExtra(ExtraSession, (string)null);
            }

            public Builder SetToolbarColor(int color)
            {
                intent.PutExtra(ExtraToolbarColor, color);
                return this;
            }

            /// <summary>
            /// The flag is dropped, where the support library puts it into the intent as an extra.
            /// </summary>
            public Builder SetShowTitle(bool showTitle)
            {
                return this;
            }

            public Builder EnableUrlBarHiding()
            {
                return this;
            }

            public CustomTabsIntent Build()
            {
                return new CustomTabsIntent(intent);
            }
        }
    }
}
