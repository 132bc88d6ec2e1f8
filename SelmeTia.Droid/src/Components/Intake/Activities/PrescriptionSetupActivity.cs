/*
 * Edits the intake schedule of a prescription or of a user product through a
 * PrescriptionSetupViewModel, held in an architecture-components ViewModel container so it
 * outlives configuration changes. OnCreate chooses the view model kind from whichever id extra the
 * intent carries. It then creates one section fragment per view model section, or finds them again
 * by tag after recreation, and wires the delete and save buttons. Each resume loads the view model
 * once the database is connected and then pushes header, section and summary data to the views on
 * the UI thread. While the activity is resumed, view model change events are forwarded to the
 * matching fragments. Save and delete run asynchronously behind a progress dialog and report their
 * outcome in alert dialogs.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Arch.Lifecycle;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.Generic.Interface;
using SelmeTia.Droid.Helpers;
using Fragment = Android.App.Fragment;

using SupportFragment = Android.Support.V4.App.Fragment;
using SelmeTia.ViewModels.Schedule;
using SelmeTia.Droid.Components.Intake.PrescriptionFragments;
using SelmeTia.Services;
using FragmentTransaction = Android.Support.V4.App.FragmentTransaction;
using static SelmeTia.ViewModels.Schedule.PrescriptionSetupViewModel;
using System.Linq;

namespace SelmeTia.Droid.Components.Intake.Activities
{
    /// <summary>
    /// Keeps one view model across activity recreation. The Set methods create the model only when
    /// none exists yet, so repeated calls after a rotation keep the retained instance and its
    /// edits. One of them must run before Load or the ViewModel property is used.
    /// </summary>
    public class PrescriptionSetupViewModelContainer : ViewModel
    {
        public PrescriptionSetupViewModel ViewModel;
        /// <summary>
        /// Set before the reload is awaited, so a second Load call made while the first is still
        /// running returns at once. It stays set even if Reload throws.
        /// </summary>
        private bool _loaded;

        public void SetPrescription(string prescriptionId, string[] selectedMoments)
        {
            if (ViewModel == null)
            {
                ViewModel = new PrescriptionSetupViewModel(ConstructorType.Prescription, prescriptionId, selectedMoments);
            }
        }

        public void SetUserProduct(string userProductId, string[] selectedMoments)
        {
            if (ViewModel == null)
            {
                ViewModel = new PrescriptionSetupViewModel(ConstructorType.UserProduct, userProductId, selectedMoments);
            }
        }

        public async Task Load()
        {
            if (_loaded)
            {
                return;
            }

            _loaded = true;
            await ViewModel.Reload();
        }

    }

    [Activity()]
    public class PrescriptionSetupActivity : SelmeTiaSecureActivity
    {
        /// <summary>
        /// Which of the two id keys is present decides the view model kind and whether the delete
        /// button is shown. The selected-moments array is optional.
        /// </summary>
        private const string KEY_USERPRODUCT_ID = "userproductId";
        private const string KEY_PRESCRIPTION_ID = "prescriptionId";
        private const string KEY_SELECTED_MOMENTS = "selectedMoments";

        private PrescriptionSetupViewModelContainer ViewModelContainer;


        private View LlHeader;
        private View Colorbar;
        private TextView TxtTitle;
        private TextView TxtSubtitle;
        private TextView txtSummary;
        private Button btnDelete;

        /// <summary>
        /// Indexed like ViewModel.Sections, so slot i always belongs to section i. A section type
        /// without a fragment leaves a null slot, and the as-casts in the update methods simply
        /// pass over it.
        /// </summary>
        private SupportFragment[] Fragments;

        private bool ActivityIsVisible;

        /// <summary>
        /// The id is stored under the user product key or the prescription key according to type.
        /// Selected moments are added only when non-null; otherwise OnCreate passes null to the
        /// view model.
        /// </summary>
        public static Intent NewIntent(Context context, ConstructorType type, string id, string[] selectedMoments = null)
        {
            var intent = new Intent(context, typeof(PrescriptionSetupActivity));
            intent.PutExtra(type == ConstructorType.UserProduct ? KEY_USERPRODUCT_ID : KEY_PRESCRIPTION_ID, id);
            if (selectedMoments != null)
            {
                intent.PutExtra(KEY_SELECTED_MOMENTS, selectedMoments);
            }
            return intent;
        }
        
        /// <summary>
        /// Shortcut to the container's model. It is null until OnCreate has called one of the
        /// container's Set methods.
        /// </summary>
        private PrescriptionSetupViewModel ViewModel
        {
            get
            {
                return ViewModelContainer.ViewModel;
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Helpers.Fb.Log("flex_moment_view");

            // Create/get the viewmodel to store the data
            ViewModelContainer =
                ViewModelProviders.Of(this).Get(Java.Lang.Class.FromType(typeof(PrescriptionSetupViewModelContainer))) as PrescriptionSetupViewModelContainer;

            string[] selectedMoments = null;

            if (Intent.HasExtra(KEY_SELECTED_MOMENTS))
            {
                selectedMoments = Intent.GetStringArrayExtra(KEY_SELECTED_MOMENTS);
            }
            
            // When both ids are present the user product extra wins. Because the container keeps
            // an existing model, these calls do nothing after a recreation.
            if (Intent.HasExtra(KEY_USERPRODUCT_ID))
            {
                var userproductId = Intent.GetStringExtra(KEY_USERPRODUCT_ID);
                ViewModelContainer.SetUserProduct(userproductId, selectedMoments);
            }
            else if (Intent.HasExtra(KEY_PRESCRIPTION_ID))
            {
                var prescriptionId = Intent.GetStringExtra(KEY_PRESCRIPTION_ID);
                ViewModelContainer.SetPrescription(prescriptionId, selectedMoments);
            }

            SetContentView(Resource.Layout.activity_prescriptionedit_new);

            LlHeader = FindViewById(Resource.Id.recypr_card);
            TxtTitle = FindViewById<TextView>(Resource.Id.txt_title);
            TxtSubtitle = FindViewById<TextView>(Resource.Id.txt_subtitle);
            txtSummary = FindViewById<TextView>(Resource.Id.txt_summary);
            Colorbar = FindViewById(Resource.Id.colorbar);
            btnDelete = FindViewById<Button>(Resource.Id.btn_delete);

            // Deleting is offered only when the screen was opened for a prescription, not for a
            // user product.
            btnDelete.Visibility = (Intent.HasExtra(KEY_PRESCRIPTION_ID)) ? ViewStates.Visible : ViewStates.Gone;
            btnDelete.Click += (a, b) =>
            {
                new AlertDialog.Builder(this).SetMessage("Weet u zeker dat u deze inname wilt verwijderen?")
                    .SetPositiveButton("Ja", (c, d) =>
                    {                        
                        var progressBar = new ProgressDialog(this);
                        progressBar.SetMessage("Inname verwijderen");
                        progressBar.Show();
                        // The continuation is scheduled on the captured UI synchronization
                        // context, so it can dismiss the dialog, show alerts and call Finish
                        // directly. On a fault the first inner exception is logged and reported,
                        // and the activity stays open.
                        ViewModel.Delete().ContinueWith(t =>
                        {
                            progressBar.Dismiss();
                            if (t.IsFaulted)
                            {
                                var error = t.Exception.InnerExceptions.First();
                                Logger.Log(error);
                                CrashReporting.Instance.Report(this, error);
                                new AlertDialog.Builder(this)
                                    .SetMessage("Deze inname kon niet worden verwijderd")
                                    .SetPositiveButton("Oke", (g, h) => { })
                                    .Show();
                                return;
                            }
                            Finish();
                        }, TaskScheduler.FromCurrentSynchronizationContext());
                    })
                    .SetNegativeButton("Nee", (e, f) => { }).Show();;
                
            };

            FindViewById(Resource.Id.btn_save).Click += (sender, args) => SavePrescription();
            
            // Sections is read here before the view model has been reloaded, so its length at this
            // point fixes the number of fragment slots.
            Fragments = new SupportFragment[ViewModel.Sections.Length];

            // On first creation each section gets a new fragment tagged "prescriptionfragment"
            // plus its index. After recreation the fragment manager restores those fragments
            // itself, so they are looked up by the same tags instead of being added twice.
            if (savedInstanceState == null)
            {
                FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();
                for (int i = 0; i < ViewModel.Sections.Length; i++)
                {
                    SupportFragment fragment = null;
                    switch (ViewModel.Sections[i].SectionType)
                    {
                        case PrescriptionSetupSectionType.Disable:
                            fragment = DisableScheduleFragment.Instance();
                            break;
                        case PrescriptionSetupSectionType.StartStop:
                            fragment = StartStopFragment.Instance();
                            break;
                        case PrescriptionSetupSectionType.Frequency:
                            fragment = FrequencyFragment.Instance();
                            break;
                        case PrescriptionSetupSectionType.Moments:
                            fragment = MomentsFragment.Instance();
                            break;
                    }

                    // Section types outside the four handled cases add no fragment and leave the
                    // slot null.
                    if (fragment != null)
                    {
                        transaction.Add(Resource.Id.container, fragment, "prescriptionfragment" + i);
                        Fragments[i] = fragment;
                    }
                }
                transaction.Commit();
            }
            else
            {
                for (int i = 0; i < ViewModel.Sections.Length; i++)
                {
                    Fragments[i] = SupportFragmentManager.FindFragmentByTag("prescriptionfragment" + i);
                }
            }
            InitToolBar();
        }
        
        private void InitToolBar()
        {
            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            // Enable the back button
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            SupportActionBar.SetHomeButtonEnabled(true);
        }

        /// <summary>
        /// Loads at once if the database is already connected. Otherwise DbConnectionChanged starts
        /// the load when the connection comes up. OnPause removes every subscription made here, so
        /// handlers are not attached twice across pause and resume cycles.
        /// </summary>
        protected override void OnResume()
        {
            ActivityIsVisible = true;
            base.OnResume();
            if (IsDatabaseConnected)
            {
                LoadViewModel();
            }
            DatabaseConnectionChanged += DbConnectionChanged;
            SetChangedActions();
        }

        protected override void OnPause()
        {
            RemoveChangedActions();
            DatabaseConnectionChanged -= DbConnectionChanged;
            this.ActivityIsVisible = false;
            base.OnPause();
        }



        /// <summary>
        /// The toolbar's up arrow finishes without saving and without setting a result.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        private void SetChangedActions()
        {
            ViewModel.FrequencyUpdated += UpdateFrequencyData;
            ViewModel.StartStopUpdated += UpdateStartStopData;
            ViewModel.MomentsUpdated += UpdateMomentsData;
            ViewModel.SummaryUpdated += SummaryUpdated;
        }

        private void RemoveChangedActions()
        {
            ViewModel.SummaryUpdated -= SummaryUpdated;
            ViewModel.MomentsUpdated -= UpdateMomentsData;
            ViewModel.StartStopUpdated -= UpdateStartStopData;
            ViewModel.FrequencyUpdated -= UpdateFrequencyData;
        }

        private void DbConnectionChanged(bool isConnected)
        {
            if (isConnected)
            {
                LoadViewModel();
            }
        }

        /// <summary>
        /// Load itself returns early after the first call, but this continuation still runs each
        /// time, so every resume or reconnect reapplies the view model data to the views. The
        /// continuation is not bound to the UI scheduler, hence RunOnUiThread. It also runs when
        /// Load faulted.
        /// </summary>
        private void LoadViewModel()
        {
            ViewModelContainer.Load().ContinueWith(t =>
            {
                RunOnUiThread(SetFragmentData);
            });
        }

        /// <summary>
        /// Fragments and Sections share indexes, so each fragment is filled from the section at the
        /// same position.
        /// </summary>
        private void SetFragmentData()
        {
            SetHeaderData();

            for (int i = 0; i < Fragments.Length; i++)
            {
                SetSectionData(ViewModel.Sections[i].SectionType, Fragments[i]);
            }
            txtSummary.Text = ViewModel.Summary;
        }

        private void SetHeaderData()
        {
            LlHeader.Visibility = ViewStates.Visible;
            Title = ViewModel.Title;
            TxtTitle.Text = ViewModel.Title;
            TxtSubtitle.Text = ViewModel.SubTitle;
            
            // The colour bar defaults to transparent. A colour string that ParseColor rejects is
            // reported and leaves the bar transparent instead of ending the screen.
            var color = Android.Graphics.Color.Transparent;
            if (!ViewModel.Color.IsNullOrEmpty())
            {
                try
                {
                    color = Android.Graphics.Color.ParseColor(ViewModel.Color);
                }
                catch (Exception e)
                {
                    CrashReporting.Instance.Report(this, e);
                }
            }
            
            Colorbar.SetBackgroundColor(color);
        }

        /// <summary>
        /// The as-cast checks that the fragment implements the interface for this section's content
        /// type, and it skips null slots. A section type outside the four cases throws.
        /// </summary>
        private void SetSectionData(PrescriptionSetupSectionType section, SupportFragment fragment)
        {
            switch (section)
            {
                case PrescriptionSetupSectionType.Disable:
                    (fragment as ISectionFragment<DisableScheduleContent>)?.SetSectionData(ViewModel.DisableScheduleSection);
                    break;
                case PrescriptionSetupSectionType.StartStop:
                    (fragment as ISectionFragment<StartStopContent>)?.SetSectionData(ViewModel.StartStopSection);
                    break;
                case PrescriptionSetupSectionType.Frequency:
                    (fragment as ISectionFragment<FrequencyContent>)?.SetSectionData(ViewModel.FrequencySection);
                    break;
                case PrescriptionSetupSectionType.Moments:
                    (fragment as ISectionFragment<MomentsContent>)?.SetSectionData(ViewModel.MomentsSection);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(section), section, null);
            }
        }

        /// <summary>
        /// This handler and the next two are driven by view model events. Each one tries every
        /// fragment; only the fragment implementing the matching content interface receives the new
        /// section data.
        /// </summary>
        private void UpdateStartStopData()
        {
            foreach (var fragment in Fragments)
            {
                (fragment as ISectionFragment<StartStopContent>)?.SetSectionData(ViewModel.StartStopSection);
            }
        }

        private void UpdateFrequencyData()
        {
            foreach (var fragment in Fragments)
            {
                (fragment as ISectionFragment<FrequencyContent>)?.SetSectionData(ViewModel.FrequencySection);
            }
        }

        private void UpdateMomentsData()
        {
            foreach (var fragment in Fragments)
            {
                (fragment as ISectionFragment<MomentsContent>)?.SetSectionData(ViewModel.MomentsSection);
            }
        }

        private void SummaryUpdated()
        {
            txtSummary.Text = ViewModel.Summary;
        }

        /// <summary>
        /// Save gets a callback for messages raised during saving. The callback wraps its alert in
        /// RunOnUiThread so it can be called from any thread. The final continuation runs on the
        /// captured UI context.
        /// </summary>
        private void SavePrescription()
        {
            var progressBar = new ProgressDialog(this);
            progressBar.SetMessage("Inname opslaan");
            progressBar.Show();

            ViewModel.Save(message =>
                   {
                       RunOnUiThread(() =>
                       {
                           new AlertDialog.Builder(this)
                               .SetMessage(message)
                               .SetPositiveButton("Oke", (sender, args) =>
                               {
                               })
                               .Show();
                       });
                   }).ContinueWith(t =>
                   {
                       progressBar.Dismiss();
                       var isFaulted = t.IsFaulted;
                       if (isFaulted)
                       {
                           var error = t.Exception.InnerExceptions.First();
                           Logger.Log(error);
                           CrashReporting.Instance.Report(this, error);
                       }
                       // A false result without a fault ends here, with no confirmation dialog,
                       // and the activity stays open.
                       if (!isFaulted && !t.Result)
                       {
                           return;
                       }

                       // On success, OK on the confirmation sets Result.Ok and finishes. On
                       // failure, OK only closes the dialog.
                       new AlertDialog.Builder(this)
                           .SetMessage(isFaulted
                               ? "Dit schema kon niet worden opgeslagen"
                               : "Het schema is opgeslagen")
                           .SetPositiveButton("Oke", (sender, args) =>
                           {
                               if (!isFaulted)
                               {
                                   SetResult(Result.Ok);
                                   Finish();
                               }
                           })
                           .Show();
                   }, TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
