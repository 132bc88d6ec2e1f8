using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.MedicalFile.Diary.Activities;
using SelmeTia.Droid.Components.MedicalFile.Diary.Fragments;
using SelmeTia.Droid.Helpers;
using SelmeTia.Models.UserDB;

namespace SelmeTia.Droid.Components.More.Modules.NEF
{
    /// <summary>
    /// The epilepsy module's calendar: a month per section, the days with attacks marked; a day opens its attacks, the button adds an attack.
    /// </summary>
    [Activity(Label = "NEFCalendarActivity")]
    public class NEFCalendarActivity : SelmeTiaSecureActivity
    {
        /// <summary>
        /// Request code for adding an attack. OnActivityResult reloads whenever the database is
        /// connected, whatever the request code or result.
        /// </summary>
        private const int REQUEST_ATTACK = 1;
        /// <summary>
        /// The window is this month plus the 11 before it: in month M, the calendar starts at M
        /// minus 11, unless an attack is older.
        /// </summary>
        private const int MONTHS_SHOWN = 12;

        private RecyclerView rvCalendar;
        private TextView txtNoAttacks;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_nef_calendar);

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.Title = "Aanvallenkalender";
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);

            rvCalendar = FindViewById<RecyclerView>(Resource.Id.rvCalendar);
            txtNoAttacks = FindViewById<TextView>(Resource.Id.txtNoAttacks);

            var btnAddAttack = FindViewById<Button>(Resource.Id.btnAddAttack);
            btnAddAttack.Text = "Aanval toevoegen";
            btnAddAttack.Click += (sender, args) =>
            {
                var intent = new Intent(this, typeof(DiaryInputActivity));
                intent.PutExtra(DiaryInputActivity.ENTRY_TYPE, (int)TimeLineEntryType.NEF_ATTACK);
                intent.PutExtra(DiaryInputActivity.FRAGMENT_TYPE, typeof(TimeLineEntryInputFragmentNEF).FullName);
                StartActivityForResult(intent, REQUEST_ATTACK);
            };
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Loads at once if already connected, otherwise waits for the event. The handler is
            // removed in OnPause, so it never runs while paused and is not added twice over
            // repeated resumes.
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
            if (isConnected)
            {
                LoadCalendar();
            }
        }

        /// <summary>
        /// The months from a year ago (or the first attack, if earlier) up to this month, each with the attack entries of that month.
        /// </summary>
        private void LoadCalendar()
        {
            // Only attack entries are used; the types are compared as ints.
            var entries = TimeLineEntry.Where(e => (int)e.Type == (int)TimeLineEntryType.NEF_ATTACK).ToList();

            // Months are kept as the first day, so AddMonths and the comparisons below work on
            // whole months.
            var thisMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            var firstMonth = thisMonth.AddMonths(-(MONTHS_SHOWN - 1));
            // Min throws on an empty sequence, so the earliest attack is looked up only when there
            // is one.
            if (entries.Count > 0)
            {
                var firstEntry = entries.Min(e => e.DateTime);
                var firstEntryMonth = new DateTime(firstEntry.Year, firstEntry.Month, 1);
                if (firstEntryMonth < firstMonth)
                {
                    firstMonth = firstEntryMonth;
                }
            }

            var months = new List<Nef_CalendarItemHelper>();
            // Newest month first, down to and including firstMonth: 12 sections when no attack is
            // older than the window. Entries dated after this month fall in no section.
            for (var month = thisMonth; month >= firstMonth; month = month.AddMonths(-1))
            {
                var monthEntries = entries.Where(e => e.DateTime.Year == month.Year && e.DateTime.Month == month.Month).ToList();
                months.Add(new Nef_CalendarItemHelper(month, monthEntries));
            }

            // The notice shows only when there are no attacks at all; the empty months are still
            // listed.
            txtNoAttacks.Visibility = entries.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
            txtNoAttacks.Text = "U heeft nog geen aanvallen vastgelegd.";

            var adapter = new NefCalendarAdapter(this, months);
            // Seven columns. The adapter gets the layout manager before the RecyclerView does, so
            // its span lookup is in place before the first layout.
            var layoutManager = new GridLayoutManager(this, 7);
            adapter.setLayoutManager(layoutManager);
            rvCalendar.SetLayoutManager(layoutManager);
            rvCalendar.SetAdapter(adapter);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (IsDatabaseConnected)
            {
                LoadCalendar();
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
    }
}
