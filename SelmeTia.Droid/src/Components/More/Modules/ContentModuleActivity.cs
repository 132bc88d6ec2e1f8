/*
 * Shows one content module, looked up by the id in the KEY_MODULE_ID extra, with its HTML
 * description and an on/off switch. Loading waits for the database: OnResume loads at once when
 * connected and also listens to DatabaseConnectionChanged until OnPause. Because the module field
 * is set on the first successful load, loading happens only once. Flipping the switch saves the
 * new state, logs an analytics event, sets Result.Ok for the opener, and adds or removes the NEF
 * functions fragment.
 */
using Android.App;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.More.Modules.NEF;
using SelmeTia.Droid.Helpers;
using SelmeTia.Models.UserDB;

namespace SelmeTia.Droid.Components.More.Modules
{
    /// <summary>
    /// A content module (for instance epilepsy, driving ability): what it offers, a switch to turn it on or off and, when on, its functions.
    /// The More menu opens it for a result, so its list shows the new state.
    /// </summary>
    [Activity(Label = "ContentModuleActivity")]
    public class ContentModuleActivity : SelmeTiaSecureActivity
    {
        /// <summary>
        /// Intent extra key holding the module's id; it is read only once the database is
        /// connected.
        /// </summary>
        public const string KEY_MODULE_ID = "ModuleId";

        private ContentModule module;
        private TextView txtModuleTitle;
        private TextView txtModuleDescription;
        private Switch swModuleOn;
        /// <summary>
        /// Keeps the switch handler from being attached more than once across loads.
        /// </summary>
        private bool switchBound;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_content_module);

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);

            txtModuleTitle = FindViewById<TextView>(Resource.Id.txtModuleTitle);
            txtModuleDescription = FindViewById<TextView>(Resource.Id.txtModuleDescription);
            swModuleOn = FindViewById<Switch>(Resource.Id.swModuleOn);
        }

        protected override void OnResume()
        {
            base.OnResume();

            if (IsDatabaseConnected)
            {
                OnDatabaseConnectionChanged(true);
            }

            DatabaseConnectionChanged += OnDatabaseConnectionChanged;
        }

        protected override void OnPause()
        {
            DatabaseConnectionChanged -= OnDatabaseConnectionChanged;
            base.OnPause();
        }

        private void OnDatabaseConnectionChanged(bool isConnected)
        {
            // After the first successful load module is set, so later connection events and
            // resumes do nothing.
            if (!isConnected || module != null)
                return;

            module = ContentModule.Get(Intent.GetStringExtra(KEY_MODULE_ID));
            // An unknown id closes the screen with a toast instead of showing an empty page.
            if (module == null)
            {
                Toast.MakeText(this, "Deze module is niet beschikbaar.", ToastLength.Long).Show();
                Finish();
                return;
            }

            SupportActionBar.Title = module.Title;
            txtModuleTitle.Text = module.Title;
            txtModuleDescription.TextFormatted = Html.FromHtml(module.Description ?? "");

            // On first load Checked is set before the handler is attached, so this initial value
            // does not count as a user change; SetModuleOn also returns early when the state is
            // unchanged.
            swModuleOn.Checked = module.IsOn;
            if (!switchBound)
            {
                swModuleOn.CheckedChange += (sender, args) => SetModuleOn(args.IsChecked);
                switchBound = true;
            }

            ShowFunctionality();
        }

        private void SetModuleOn(bool isOn)
        {
            // Matching states are skipped, so setting the switch to the module's current state
            // saves and logs nothing.
            if (module == null || module.IsOn == isOn)
                return;

            module.IsOn = isOn;
            module.Save();
            module.UpdateIsOn();

            AnalyticsSDkHelper.Instance.LogEvent(isOn ? "module_turned_on" : "module_turned_off", null,
                new System.Collections.Generic.Dictionary<string, string> { { "module", module.Name } });

            // Ok tells the opener the state changed; a screen that was only viewed keeps the
            // default result.
            SetResult(Result.Ok);
            ShowFunctionality();
        }

        /// <summary>
        /// Shows the functions of a module that is on (the epilepsy module's attack alarm and calendar).
        /// </summary>
        private void ShowFunctionality()
        {
            // Checking the container first means an on NEF module gets its fragment only if none
            // is present yet, and any other state removes an existing fragment; other modules
            // never get one.
            var current = SupportFragmentManager.FindFragmentById(Resource.Id.flModuleFunctionality);
            var transaction = SupportFragmentManager.BeginTransaction();

            if (module.IsOn && module.Name == ContentModule.NEF)
            {
                if (current == null)
                {
                    transaction.Add(Resource.Id.flModuleFunctionality, new NEFFunctionalityFragment());
                }
            }
            else if (current != null)
            {
                transaction.Remove(current);
            }

            // CommitAllowingStateLoss lets the change go through even after the activity's state
            // has been saved, at the cost of the change not being kept in that saved state.
            transaction.CommitAllowingStateLoss();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toolbar's up arrow simply finishes, returning to the opener with whatever result
            // was set.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
