/*
 * Builds one welcome page from an icon, a background image and two texts. NewInstance stores these
 * in the fragment's Arguments bundle under the key constants, and OnCreateView reads them back by
 * the same keys, so the two must stay in step.
 */
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;

namespace SelmeTia.Droid.Components.GettingStarted
{
    public class GettingStartedWelcomePageFragment : Fragment
    {
        private const string KEY_TITLE = "title";

        private const string KEY_SUBTITLE = "subtitle";

        private const string KEY_ICON = "icon";

        private const string KEY_BACKGROUND = "background";

        /// <summary>
        /// Passing values through Arguments rather than fields lets them survive when Android
        /// recreates the fragment through its parameterless constructor.
        /// </summary>
        public static GettingStartedWelcomePageFragment NewInstance(int imgIcon, int imgBackground, string title, string subtitle)
        {
            GettingStartedWelcomePageFragment fragment = new GettingStartedWelcomePageFragment() { Arguments = new Bundle() };
            fragment.Arguments.PutInt(KEY_ICON, imgIcon);
            fragment.Arguments.PutInt(KEY_BACKGROUND, imgBackground);
            fragment.Arguments.PutString(KEY_TITLE, title);
            fragment.Arguments.PutString(KEY_SUBTITLE, subtitle);
            return fragment;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_gettingstarted_page, container, false);
            // imgIcon and imgBackground must be drawable resource ids, because they go straight to
            // SetImageResource.
            view.FindViewById<ImageView>(Resource.Id.image_icon).SetImageResource(Arguments.GetInt(KEY_ICON));
            view.FindViewById <ImageView> (Resource.Id.img_background).SetImageResource(Arguments.GetInt(KEY_BACKGROUND));
            view.FindViewById <TextView>(Resource.Id.title).Text = Arguments.GetString(KEY_TITLE);
            view.FindViewById <TextView>(Resource.Id.subtitle).Text = Arguments.GetString(KEY_SUBTITLE);

            return view;
        }
    }
}
