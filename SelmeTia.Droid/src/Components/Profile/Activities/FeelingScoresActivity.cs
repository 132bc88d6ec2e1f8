/*
 * Hosts the feelings overview of the medical-complaints section, opened from within the app or
 * through the http, https and selmetia links declared on the class. It places a
 * FeelingsOverviewFragment in the generic fragment container and sets up the toolbar with an up
 * button that leads back toward SelmeTiaActivity.
 */
using Android.App;
using Android.OS;
using Android.Content;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.MedicalFile.FeelingScore;
using Android.Support.V7.Widget;
using SelmeTia.ViewModels;

namespace SelmeTia.Droid.Components.Profile.Activities
{
    [Activity(
        ParentActivity = typeof(SelmeTiaActivity), 
        Label = "SelmeTia"
    )]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataScheme = "https",
        DataHost = "open.selmetia.example",
        DataPathPrefix = "/feelings")]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataScheme = "http",
        DataHost = "open.selmetia.example",
        DataPathPrefix = "/feelings")]   
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataScheme = "selmetia",
        DataHost = "account",
        DataPathPrefix = "/medicalComplaints")]
    
    public class FeelingScoresActivity : SelmeTiaSecureActivity
    {
        protected override void OnCreate (Bundle bundle)
        {
            base.OnCreate (bundle);

            SetContentView(Resource.Layout.LayoutGenericFragmentHost);

            // Init fragment
            if (SupportFragmentManager.FindFragmentById(Resource.Id.fragmentContainer) == null)
            {
                SupportFragmentManager.BeginTransaction()
                    .Add(Resource.Id.fragmentContainer, new FeelingsOverviewFragment())
                    .CommitAllowingStateLoss();
            }

            // Init toolbar
            InitToolBar();
        }

        private void InitToolBar()
        {
            // SupportActionBar refers to this toolbar only after SetSupportActionBar has been
            // called, so the calls below must come after it.
            Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.Title = ProfileResources.MedicalComplaints;
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);
        }
    }
}
