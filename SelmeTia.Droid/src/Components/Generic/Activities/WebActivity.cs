/*
 * Hosts one web-content fragment chosen by an integer type extra: a leaflet viewer for PDFs, a web
 * view for links, a pharmacy search page for a medicine name, or a price page for a code. Callers
 * build the intent with NewIntent, or ShowPrivacyView, using the extra keys defined here. OnCreate
 * reads the extras, picks the fragment, sets the toolbar title from the label and adds the
 * fragment only on a fresh start.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Text.Method;
using Android.Views;
using SelmeTia.Droid.App;
using SelmeTia.Droid.Components.Generic.Fragments;
using SelmeTia.Droid.Components.Generic.Interface;
using SelmeTia.Droid.Fragments;
using Xamarin.Essentials;
using Fragment = Android.Support.V4.App.Fragment;
using FragmentTransaction = Android.Support.V4.App.FragmentTransaction;

namespace SelmeTia.Droid.Components.Generic.Activities
{
	[Activity(Label = "WebActivity")]
	public class WebActivity : SelmeTiaSecureActivity
	{
        /// <summary>
        /// Keys under which the type, content, label, code and medicine name travel in the intent
        /// extras; OnCreate reads them back with these same constants.
        /// </summary>
        public const string FRAGMENT_TYPE = "type";
        public const string MEDIA_CONTENT = "content";
        public const string MEDIA_LABEL = "label";
        public const string CODE_RVG = "rvg";
        public const string MEDICINE_NAME = "medicine";
        public const string MAIN_TAB_SELECTED = "tabje";

        /// <summary>
        /// Opens a Link-type screen titled with the privacy string; the default address is used
        /// unless the caller passes another url.
        /// </summary>
        public static void ShowPrivacyView(Context context, string url= "https://selmetia.example/privacy?utm_campaign=inapp&utm_medium=app&utm_source=selmetia_v1")
        {
            context.StartActivity(NewIntent(context, context.GetString(Resource.String.PrivacyTitle), url));
        }

        /// <summary>
        /// Travels in the intent as its int value, so reordering members changes what a stored
        /// integer means. Link has no case of its own in OnCreate and falls into the default
        /// branch.
        /// </summary>
        public enum Type
        {
            PDF,
            Link,
            Pharmacy,
            MedicineCosts,
            Default
        }


        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            MedApplication.DatabaseConnectionEstablished();
            SetContentView(Resource.Layout.activity_fragment_single);
            // A missing type extra falls back to Default, which shows the content in a web view
            // exactly like Link.
            Type type = (Type)Intent.GetIntExtra(FRAGMENT_TYPE, (int)Type.Default);
            string content = Intent.GetStringExtra(MEDIA_CONTENT);
            string label = Intent.GetStringExtra(MEDIA_LABEL);
            Fragment fragment;

            switch (type)
            {
                case Type.PDF:
                    fragment = LeafletFragment.NewInstance(content, label);
                    break;
                case Type.Pharmacy:
                    // The medicine-name extra is concatenated onto a fixed search address; the
                    // third argument is true here and false for plain links.
                    fragment =
                        WebviewFragment.NewInstance("https://www.apotheek.nl/#search/*/" + Intent.GetStringExtra(MEDICINE_NAME), "Apotheek.nl", true);
                    break;
                case Type.MedicineCosts:
                    fragment = WebviewFragment.PriceInstance(Intent.GetStringExtra(CODE_RVG));
                    break;
                default:
                    fragment = WebviewFragment.NewInstance(content, label, false);
                    break;
            }

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);
            SupportActionBar.Title = Intent.GetStringExtra(MEDIA_LABEL);

            // On recreation the fragment manager restores the earlier fragment, so the instance
            // built above is only added on a fresh start.
            if (bundle == null)
            {
                FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();
                transaction.Add(Resource.Id.containView, fragment);
                transaction.CommitAllowingStateLoss();
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Always sets type Link, so the screen takes the default web view branch, with url as
        /// content and title as both the toolbar title and the fragment label.
        /// </summary>
        public static Intent NewIntent(Context context, string title, string url)
        {
            Intent intent = new Intent(context, typeof(WebActivity));
            intent.PutExtra(WebActivity.FRAGMENT_TYPE, (int)WebActivity.Type.Link);
            intent.PutExtra(WebActivity.MEDIA_CONTENT, url);
            intent.PutExtra(WebActivity.MEDIA_LABEL, title);

            return intent;
        }

    }
}
