/*
 * Base fragment that ties a subclass to its host BaseActivity's database connection state.
 * OnAttach captures the host and rejects any other activity type. OnResume subscribes to the
 * host's DatabaseConnectionChanged event and OnPause unsubscribes from it. OnConnectionChanged
 * routes each change to OnDatabaseConnected or OnDatabaseDisconnected, so these hooks are called
 * only between resume and pause.
 */
using System;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.Generic.Adapters;
using SelmeTia.Droid.Helpers;
using SelmeTia.Services;

namespace SelmeTia.Droid.Components.Generic.Fragments
{
    public abstract class DataFragment : Fragment
    {
        #region Lifecycle
        private BaseActivity _baseActivity = null;

        /// <summary>
        /// This is false rather than throwing when the fragment is detached, because the
        /// null-conditional turns the check into null == true.
        /// </summary>
        protected bool IsDatabaseConnected => _baseActivity?.IsDatabaseConnected == true;

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);

            // If this fragment is not attached to a baseactivity it cannot work, thus we always have to do this
            _baseActivity = context as BaseActivity;
            if (_baseActivity == null)
                throw new Exception("DataFragment can only be attached to an activity extending BaseActivity");
        }

        public override void OnDetach()
        {
            _baseActivity = null;
            base.OnDetach();
        }

        public override void OnResume()
        {
            base.OnResume();

            // An already-open connection is reported at once, since the event below only fires on
            // later changes. As a result, OnDatabaseConnected runs on every resume while
            // connected.
            if (_baseActivity.IsDatabaseConnected)
            {
                OnConnectionChanged(true);
            }

            _baseActivity.DatabaseConnectionChanged += OnConnectionChanged;
        }

        public override void OnPause()
        {
            // This pairs with the subscription in OnResume, so a paused fragment gets no callbacks
            // and a later resume does not add a second handler.
            _baseActivity.DatabaseConnectionChanged -= OnConnectionChanged;
            base.OnPause();
        }

        private void OnConnectionChanged(bool isConnected)
        {
            if (isConnected)
            {
                OnDatabaseConnected();
            }
            else
            {
                OnDatabaseDisconnected();
            }
        }
        #endregion

        /// <summary>
        /// Opens the pharmacy landing page.
        /// </summary>
        protected void RegisterSelmeTiaPharmacy(object sender, EventArgs e)
        {
            // The EventHandler signature lets this be attached straight to a Click event. The URL
            // is built from the page key and the current API username and opened with request code
            // 993, and the same page key is logged as the click location.
            var uri = SharedFirebaseConfigService.Instance.GenerateLandingPageUrl("pharmacy_page_newstyle", Api.MedApi.Username, null);
            AppUriHandler.StartActivityForResult(this, uri, 993, "SelmeTia Apotheek"); 

            Helpers.AnalyticsSDkHelper.Instance.LogEvent("pharmacy_service_advert_clicked", null, 
                new System.Collections.Generic.Dictionary<string, string> { { "location", "pharmacy_page_newstyle" } });
        }

        /// <summary>
        /// This hook is optional and does nothing by default, while OnDatabaseConnected below is
        /// required.
        /// </summary>
        protected virtual void OnDatabaseDisconnected() { }  
        protected abstract void OnDatabaseConnected();
    }
}
