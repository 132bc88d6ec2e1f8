/*
 * Hosts one medical file page. The page is chosen from the content extra or, for a link opened
 * through the intent filters, from the link's first path segment; anything else falls back to
 * medical data. OnCreate sets the matching title and fragment. The personal and medical data pages
 * get a save item that calls their StoreData, and lab results get none. Activity results are
 * passed on to the hosted fragment.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.MedicalFile.Fragments;
using Fragment = Android.Support.V4.App.Fragment;

namespace SelmeTia.Droid.Components.MedicalFile.Activities
{
    /// <summary>
    /// A page of the medical file (the account tab's links): personal data, medical data (allergies, illnesses, practitioners)
    /// or lab results, by the path of its link or the <see cref="KEY_CONTENT"/> extra.
    /// </summary>
    [Activity(Label = "MedDosContentActivity")]
    [IntentFilter(new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataScheme = "selmetia",
        DataHost = "account",
        DataPathPrefix = "/genericData")]
    [IntentFilter(new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataScheme = "selmetia",
        DataHost = "account",
        DataPathPrefix = "/medicalData")]
    [IntentFilter(new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataScheme = "selmetia",
        DataHost = "account",
        DataPathPrefix = "/labResults")]
    public class MedDosContentActivity : SelmeTiaSecureActivity
    {
        public const string KEY_CONTENT = "content";

        public const string CONTENT_GENERIC_DATA = "genericData";
        public const string CONTENT_MEDICAL_DATA = "medicalData";
        public const string CONTENT_LAB_RESULTS = "labResults";

        public static Intent NewIntent(Context context, string content)
        {
            var intent = new Intent(context, typeof(MedDosContentActivity));
            intent.PutExtra(KEY_CONTENT, content);
            return intent;
        }

        // The extra takes precedence over the link. A link's first path segment is used as it
        // stands, e.g. a path /labResults/x gives labResults. Any other value, or none, gives the
        // medical data page.
        private string Content
        {
            get
            {
                var content = Intent.GetStringExtra(KEY_CONTENT);
                if (content == null && Intent.Data != null && Intent.Data.PathSegments.Count > 0)
                {
                    content = Intent.Data.PathSegments[0];
                }
                return content ?? CONTENT_MEDICAL_DATA;
            }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.LayoutGenericFragmentHost);

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);

            Fragment fragment;
            // Content is read from the intent again here and in OnCreateOptionsMenu, so both see
            // the same page.
            switch (Content)
            {
                case CONTENT_GENERIC_DATA:
                    SupportActionBar.Title = ProfileResources.GenericData;
                    fragment = new GenericDataFragment();
                    break;
                case CONTENT_LAB_RESULTS:
                    SupportActionBar.Title = ProfileResources.LabResults;
                    fragment = new LabmeasurementsFragment();
                    break;
                default:
                    SupportActionBar.Title = ProfileResources.MedicalData;
                    fragment = new MedicalDataFragment();
                    break;
            }

            // After the activity is recreated, the fragment manager already holds the earlier
            // fragment, so the one just built is not added and the restored one stays.
            // CommitAllowingStateLoss lets the commit go through even after the state has been
            // saved.
            if (SupportFragmentManager.FindFragmentById(Resource.Id.fragmentContainer) == null)
            {
                var transaction = SupportFragmentManager.BeginTransaction();
                transaction.Add(Resource.Id.fragmentContainer, fragment);
                transaction.CommitAllowingStateLoss();
            }
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Forwards every result to whichever fragment is in the container, with the result
            // code as an int. Nothing happens when the container is empty.
            SupportFragmentManager.FindFragmentById(Resource.Id.fragmentContainer)?.OnActivityResult(requestCode, (int)resultCode, data);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // the personal and medical data are kept when the user saves them (their fragments' StoreData, which closes the page)
            if (Content != CONTENT_LAB_RESULTS)
            {
                MenuInflater.Inflate(Resource.Menu.save_simple_attributes_menu, menu);
            }
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                // Up closes the page without saving.
                Finish();
                return true;
            }

            if (item.ItemId == Resource.Id.item_save)
            {
                // Only GenericDataFragment and MedicalDataFragment can store. For any other
                // fragment the save item does nothing but is still reported as handled.
                var fragment = SupportFragmentManager.FindFragmentById(Resource.Id.fragmentContainer);
                (fragment as GenericDataFragment)?.StoreData();
                (fragment as MedicalDataFragment)?.StoreData();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
