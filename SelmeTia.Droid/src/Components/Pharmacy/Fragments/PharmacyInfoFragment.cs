/*
 * Shows the selected pharmacy's contact details, weekly opening hours and detail cards, or a
 * subscribe/choose prompt when no pharmacy is selected. Rendering starts in OnDatabaseConnected
 * and runs again through update whenever PharmacyController raises ServicesUpdated, which is
 * subscribed only between OnResume and OnPause. Both paths go through updateOffline, which reads
 * PersonalInfo.Instance.SelectedPharmacy. It clears the llPharmacyCards container and rebuilds it
 * with the opening-hours card first, then one card per detail entry. The choose and modify actions
 * start activities through the parent fragment, so their results go to PharmacyFragment under
 * ACTION_GET_PHARMACY.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Net;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using SelmeTia.ViewModels.InfoBubble;
using SelmeTia.Api;
using SelmeTia.Droid.Components.Generic;
using SelmeTia.Droid.Components.Generic.Fragments;
using SelmeTia.Droid.Components.Generic.Interface;
using SelmeTia.Droid.Helpers;
using SelmeTia.Models;
using SelmeTia.Models.UserDB.PersonalInfo;

namespace SelmeTia.Droid.Components.Pharmacy.Fragments
{
    /// <summary>
    /// Hosted as a tab page of PharmacyFragment; the change-pharmacy button and the
    /// pharmacy-selection flows cast or call ParentFragment and depend on that parent.
    /// </summary>
    public class PharmacyInfoFragment : DataFragment, TabbedInterface
    {
        /// <summary>
        /// Bound once in OnCreateView for click handling; populateBasicInfo writes the text through
        /// its own fresh lookups of the same ids.
        /// </summary>
        private TextView txtName, txtAddress, txtTelephone, txtCity, txtEmail;
        private LinearLayout llPharmacyInfo, llPharmacyModify;
        private TextView tvPharmacyServicesNotSeen;

        /// <summary>
        /// Subscribe/choose prompt shown instead of llPharmacyInfo when no pharmacy is selected;
        /// the two are always toggled together.
        /// </summary>
        private View FeatureDescriptionView;
        private Button btnChooseSubscribeSelmeTiaPharmacy;
        private Button btnChooseChooseOtherSelmeTiaPharmacyFromFeatureDescription;

        private Button btnChooseChooseOtherSelmeTiaPharmacy;

        public const string KEY_PHARMACY_JSON = "naw_pharmacy_json";

        private WarningLayoutHelper warningLayoutHelper;

        /// <summary>
        /// Kept from OnAttach and used by ModifyPharmacy as the intent's context.
        /// </summary>
        private global::Android.App.Activity activity;

        private MapFragment MapFragment;

        public override void OnAttach(Android.App.Activity _activity)
        {
            // Stored before base.OnAttach so the reference is set by the time any later lifecycle
            // callback runs.
            this.activity = _activity;
            base.OnAttach(_activity);
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view;

            view = inflater.Inflate(Resource.Layout.fragment_pharmacy_info, container, false);
            txtName = view.FindViewById<TextView>(Resource.Id.txtName);
            txtAddress = view.FindViewById<TextView>(Resource.Id.txtAddress);
            txtTelephone = view.FindViewById<TextView>(Resource.Id.txtTelephone);
            txtCity = view.FindViewById<TextView>(Resource.Id.txtCity);
            txtEmail = view.FindViewById<TextView>(Resource.Id.txtEmail);
            llPharmacyInfo = view.FindViewById<LinearLayout>(Resource.Id.llPharmacyInfo);
            llPharmacyModify = view.FindViewById<LinearLayout>(Resource.Id.llPharmacyModify);
            FeatureDescriptionView = (LinearLayout)view.FindViewById(Resource.Id.llFeatureDescription);
            // The prompt is filled before its buttons are looked up, because both buttons are
            // found inside FeatureDescriptionView and not in the root view.
            ResourceHelper.GetInstance.PopulateSelmeTiaPharmacyUSPView(FeatureDescriptionView, Context);


            btnChooseSubscribeSelmeTiaPharmacy = FeatureDescriptionView.FindViewById<Button>(Resource.Id.btnChooseSubscribeSelmeTiaPharmacy);
            btnChooseSubscribeSelmeTiaPharmacy.Click += goToInAppSubscriptionForm;

            btnChooseChooseOtherSelmeTiaPharmacyFromFeatureDescription = FeatureDescriptionView.FindViewById<Button>(Resource.Id.btnChooseChooseOtherSelmeTiaPharmacyFromFeatureDescription);
            // The prompt's choose button and the one under the pharmacy info share the
            // ChooseOtherPharmacy handler.
            btnChooseChooseOtherSelmeTiaPharmacyFromFeatureDescription.Click += ChooseOtherPharmacy;

            btnChooseChooseOtherSelmeTiaPharmacy = view.FindViewById<Button>(Resource.Id.btnChooseChooseOtherSelmeTiaPharmacy);
            btnChooseChooseOtherSelmeTiaPharmacy.Click += ChooseOtherPharmacy;

            ViewGroup warningContainer = view.FindViewById<ViewGroup>(Resource.Id.rl_warning_layout);
            // WarningLayoutHelper and the service banner further down both receive the container
            // found under rl_warning_layout.
            this.warningLayoutHelper = new WarningLayoutHelper(Activity, warningContainer);

            txtTelephone.Click += (sender, e) =>
            {
                Intent dialerIntent = new Intent(Intent.ActionDial);
                // Opens the dialer prefilled with whatever text the telephone field shows;
                // ActionDial lets the user confirm the call.
                dialerIntent.SetData(Android.Net.Uri.Parse("tel:" + txtTelephone.Text));
                Activity.StartActivity(dialerIntent);
            };

            txtEmail.Click += (sender, e) =>
            {
                Intent emailIntent = new Intent(Intent.ActionSendto);
                emailIntent.SetData(Android.Net.Uri.Parse("mailto:" + txtEmail.Text));

                // ActionSendto with a mailto: URI limits the chooser to e-mail apps, addressed to
                // the displayed order e-mail.
                Activity.StartActivity(Intent.CreateChooser(emailIntent, "Verstuur e-mail"));
            };

            // Jumps the parent's pager to page index 2 with a smooth scroll; this throws if the
            // parent is not a PharmacyFragment.
            view.FindViewById(Resource.Id.btnChangePharmacy).Click += (sender, args) => {
                ((PharmacyFragment)ParentFragment).Pager.SetCurrentItem(2, true);
            };

            // Address and city both open the same map search, because OpenMaps combines the two
            // fields.
            txtAddress.Click += (sender, e) => OpenMaps();
            txtCity.Click += (sender, e) => OpenMaps();


            var warningContainerPharmacyService = view.FindViewById<ViewGroup>(Resource.Id.rl_warning_layout);

            PharmacyServiceHelper.Instance.SetPharmacyServiceBanner(this, Activity, warningContainerPharmacyService, "apotheek");

            return view;

        }

        protected void goToInAppSubscriptionForm(object sender, EventArgs e)
        {
            // Opens the in-app subscription screen without expecting a result.
            var intent = new Intent(Context, typeof(PharmacySubscriptionActivity));

            StartActivity(intent);
        }
        /// <summary>
        /// Called once the database is ready, since SelectedPharmacy is read from PersonalInfo.
        /// </summary>
        protected override void OnDatabaseConnected()
        {
            if (PersonalInfo.Instance.SelectedPharmacy == null)
            {
                ShowNoPharmacyChosenView();
                // llPharmacyModify is hidden only on this no-pharmacy path; updateOffline never
                // makes it visible again.
                llPharmacyModify.Visibility = ViewStates.Gone;
                return;
            }

            this.updateOffline();
        }

        /// <summary>
        /// Started from ParentFragment so the chosen pharmacy is returned to PharmacyFragment's
        /// OnActivityResult with ACTION_GET_PHARMACY.
        /// </summary>
        private void ChooseOtherPharmacy(Object sender, EventArgs e)
        {
            var intent = new Intent(Activity, typeof(PharmacyChooserActivity));
            ParentFragment.StartActivityForResult(intent, PharmacyFragment.ACTION_GET_PHARMACY);
        }

        public override void OnResume()
        {
            base.OnResume();
            // Subscribed only while resumed, so service updates never rebuild the view of a paused
            // fragment; OnPause removes the same handler.
            PharmacyController.ServicesUpdated += update;
        }
        public override void OnPause()
        {
            PharmacyController.ServicesUpdated -= update;
            base.OnPause();
        }
        /// <summary>
        /// Unsubscribes from ServicesUpdated so that no further update reaches this fragment after
        /// the failure.
        /// </summary>
        private void TaskFailed(System.Net.HttpStatusCode code)
        {
            PharmacyController.ServicesUpdated -= update;
            Logger.Log("oh no");
        }
        private void OpenMaps()
        {
            // The country is appended to narrow the search. For example "Dorpstraat 1" and
            // "Utrecht" give "Dorpstraat+1,+Utrecht,+Nederland" after spaces are replaced with
            // '+'.
            String LocationAddress = txtAddress.Text + ", " + txtCity.Text + ", " + "Nederland";
            String url = LocationAddress.Replace(' ', '+');

            // geo:0,0 with a q parameter asks the maps app to search for the address rather than
            // open at fixed coordinates.
            Android.Net.Uri geoLocation = Android.Net.Uri.Parse("geo:0,0?q=" + url);

            Intent mapIntent = new Intent(Intent.ActionView, geoLocation);
            // SetPackage sends the intent straight to the Google Maps app instead of showing a
            // chooser.
            mapIntent.SetPackage("com.google.android.apps.maps");

            Activity.StartActivity(mapIntent);


        }
        /// <summary>
        /// Public entry point used as the ServicesUpdated handler; it forwards to updateOffline.
        /// </summary>
        public void update()
        {
            updateOffline();
        }

        /// <summary>
        /// Rebuilds the whole info tab from locally stored data. It can run off the UI thread, so
        /// every view change goes through RunOnUiThread.
        /// </summary>
        private void updateOffline()
        {
            // Leaves early once the fragment is detached, since Activity and View are needed for
            // every step below.
            if (Activity == null || !IsAdded)
            {
                return;
            }

            // Shows the info layout before the pharmacy is read; on the null path
            // ShowNoPharmacyChosenView queues the opposite toggle afterwards, and that later
            // toggle wins.
            Activity.RunOnUiThread(() => {
                llPharmacyInfo.Visibility = ViewStates.Visible;
                FeatureDescriptionView.Visibility = ViewStates.Gone;
            });

            var pharmacy = PersonalInfo.Instance.SelectedPharmacy;

            if (pharmacy != null)
            {
                Activity?.RunOnUiThread(() =>
                {
                    // Clearing the card container first keeps repeated updates from stacking
                    // duplicate cards.
                    View.FindViewById<ViewGroup>(Resource.Id.llPharmacyCards).RemoveAllViews();
                    this.populateBasicInfo(pharmacy);
                    // Order matters: the opening-hours card is added before the detail cards, so
                    // it always sits at the top.
                    this.populateOpeningHoursCard(pharmacy);
                    this.populateCards(pharmacy);
                });

                // Stays null when PharmacyServices has not been loaded, which leaves the not-seen
                // label untouched.
                List<string> notSeenServices = null;
                if (PharmacyController.PharmacyServices != null)
                {
                    notSeenServices = PharmacyController.ServicesNotSeenYet;
                }

                if (notSeenServices != null)
                {
                    if (notSeenServices.Count > 0)
                    {
                        // Sized to the number of unseen ids; slots are filled only for ids that
                        // have a matching service title.
                        string[] servicesNotSeen = new string[notSeenServices.Count];

                        int i = 0;
                        foreach (var serviceId in notSeenServices)
                        {
                            string title = null;
                            // Linear search over all services; if several share the ID, the last
                            // one's title is used.
                            foreach (var service in PharmacyController.PharmacyServices)
                            {
                                if (service.ID == serviceId)
                                    title = service.Title;
                            }
                            if (title != null)
                            {
                                servicesNotSeen[i] = title;
                                i++;
                            }
                        }
                        // For example, titles "Herhaalrecept" and "Bezorging" give "Herhaalrecept,
                        // Bezorging", which is inserted into the localized message.
                        var imploded = string.Join(", ", servicesNotSeen);
                        Activity.RunOnUiThread(() =>
                        {
                            // Checked on the UI thread because the label is optional; without it
                            // the message is skipped.
                            if (tvPharmacyServicesNotSeen == null)
                                return;
                            tvPharmacyServicesNotSeen.Text = String.Format(GetString(Resource.String.There_are_new_services_available), imploded);
                            tvPharmacyServicesNotSeen.Visibility = ViewStates.Visible;
                        });
                    }
                    else Activity.RunOnUiThread(() =>
                    {
                        if (tvPharmacyServicesNotSeen == null)
                            return;
                        tvPharmacyServicesNotSeen.Visibility = ViewStates.Gone;
                    });
                }
                else Activity.RunOnUiThread(() =>
                {
                });

            }
            else
            {
                ShowNoPharmacyChosenView();
            }
        }

        /// <summary>
        /// The IsAdded guard prevents the Activity access below from running after the fragment has
        /// been removed.
        /// </summary>
        private void ShowNoPharmacyChosenView()
        {
            if (!IsAdded)
            {
                return;
            }

            Activity.RunOnUiThread(() => {
                llPharmacyInfo.Visibility = ViewStates.Gone;
                FeatureDescriptionView.Visibility = ViewStates.Visible;
            });
        }

        /// <summary>
        /// Looks the text views up again inside llPharmacyInfo (the locals shadow the fields) and
        /// overwrites their text with the pharmacy's name, address, phone, city and order e-mail.
        /// </summary>
        private void populateBasicInfo(SelmeTia.Api.Pharmacy pharmacy)
        {
            var basicInfoContainer = View.FindViewById(Resource.Id.llPharmacyInfo);
            var txtName = basicInfoContainer.FindViewById<TextView>(Resource.Id.txtName);
            var txtAddress = basicInfoContainer.FindViewById<TextView>(Resource.Id.txtAddress);
            var txtTelephone = basicInfoContainer.FindViewById<TextView>(Resource.Id.txtTelephone);
            var txtCity = basicInfoContainer.FindViewById<TextView>(Resource.Id.txtCity);
            var txtEmail = basicInfoContainer.FindViewById<TextView>(Resource.Id.txtEmail);
            txtName.Text = pharmacy.Name;
            txtAddress.Text = pharmacy.Address;
            txtTelephone.Text = pharmacy.Telephone;
            txtCity.Text = pharmacy.City;
            txtEmail.Text = pharmacy.OrderEmail;

            // Tints the three contact icons to pinky_grey each time the info is populated.
            BitmapHelpers.FilterColorImageView(Activity, View.FindViewById<ImageView>(Resource.Id.imgHome), Resource.Color.pinky_grey);
            BitmapHelpers.FilterColorImageView(Activity, View.FindViewById<ImageView>(Resource.Id.imgMail),Resource.Color.pinky_grey);
            BitmapHelpers.FilterColorImageView(Activity, View.FindViewById<ImageView>(Resource.Id.imgOffice), Resource.Color.pinky_grey);
        }

        /// <summary>
        /// ReorderToFront brings an already running settings activity forward instead of stacking a
        /// new one; the result goes to the parent under ACTION_GET_PHARMACY.
        /// </summary>
        private void ModifyPharmacy(Object sender, EventArgs e)
        {
            Intent intent = new Intent(this.activity, typeof(PharmacySettingsActivity));
            intent.SetFlags(ActivityFlags.ReorderToFront);

            ParentFragment.StartActivityForResult(intent, PharmacyFragment.ACTION_GET_PHARMACY);

        }

        /// <summary>
        /// Adds one card per entry in pharmacy.Details below the opening-hours card; the card type
        /// decides the content and click behaviour.
        /// </summary>
        private void populateCards(SelmeTia.Api.Pharmacy pharmacy)
        {
            var cardsContainer = View.FindViewById<ViewGroup>(Resource.Id.llPharmacyCards);
            
            // Any fragment tagged "MapFragment" is removed from the activity before the cards are
            // rebuilt.
            var storedMapFrag = Activity.FragmentManager.FindFragmentByTag("MapFragment");
            if(storedMapFrag != null)
            {
                Activity.FragmentManager.BeginTransaction().Remove(storedMapFrag).Commit();
            }

            // An empty or null Details list adds no cards, leaving only the opening-hours card.
            if (pharmacy.Details != null && pharmacy.Details.Count >= 1)
            {
                foreach (var details in pharmacy.Details)
                {
                    try
                    {
                        var serviceCard = Activity.LayoutInflater.Inflate(Resource.Layout.pharmacy_info_card, cardsContainer, false);
                        var serviceCardTitle = serviceCard.FindViewById<TextView>(Resource.Id.txtCardTitle);
                        var serviceCardIcon = serviceCard.FindViewById<ImageView>(Resource.Id.imgCard);
                        var serviceCardContent = serviceCard.FindViewById<TextView>(Resource.Id.txtCardContent);

                        // The title is set only when the label is present, so otherwise the
                        // layout's default text stays.
                        if (serviceCardTitle != null && details.Label != null)
                            serviceCardTitle.Text = details.Label;

                        BitmapHelpers.FilterColorImageView(Activity, serviceCard.FindViewById<ImageView>(Resource.Id.imgCard), Resource.Color.pinky_grey);

                        switch (details.Type)
                        {
                            // HTML content replaces the card body, and the title is then hidden,
                            // so the HTML carries its own heading.
                            case "html":
                                if (serviceCardContent != null && details.Content != null)
                                {
                                    serviceCardContent.TextFormatted = Html.FromHtml(details.Content);
                                    serviceCardTitle.Visibility = ViewStates.Gone;
                                }
                                break;
                            case "location":
                                // continue skips AddView, so location entries produce no card at
                                // all.
                                continue;
                            case "link":
                                // Link cards show a fixed prompt; the click opens details.Content
                                // as a URI in an app chosen by the user.
                                serviceCardContent.Text = "Klik hier om te openen in uw browser.";
                                serviceCard.Click += (a, b) =>
                                {
                                    Android.Net.Uri uri = Android.Net.Uri.Parse(details.Content);
                                    Intent intent = Intent.CreateChooser(new Intent(Intent.ActionView, uri), "Open with");
                                    StartActivity(intent);
                                };
                                break;
                            case "image":
                                // Image cards are still added but stay hidden. Types not listed
                                // keep the title and the layout's default body.
                                serviceCard.Visibility = ViewStates.Gone;
                                break;
                        }

                        // Only cards that reach this line become visible in the list.
                        cardsContainer.AddView(serviceCard);

                        serviceCard = null;
                        serviceCardTitle = null;
                        serviceCardContent = null;
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Subclasses Java.Lang.Object so it can be passed to the Android map API as an
        /// IOnMapReadyCallback.
        /// </summary>
        private class MyOnMapReady : Java.Lang.Object, IOnMapReadyCallback
        {
            private double Lat;
            private double Lng;

            public MyOnMapReady(double lat, double lng)
            {
                Lat = lat;
                Lng = lng;
            }

            /// <summary>
            /// Centres the camera at zoom 16 on the stored coordinates and drops a single marker
            /// there; a null map is ignored.
            /// </summary>
            public void OnMapReady(GoogleMap Map)
            {
                if (Map != null)
                {
                    LatLng yourLoc = new LatLng(Lat, Lng);

                    CameraPosition.Builder builder = CameraPosition.InvokeBuilder();
                    builder.Target(yourLoc);
                    builder.Zoom(16);
                    CameraUpdate cameraUpdate = CameraUpdateFactory.NewCameraPosition(builder.Build());
                    Map.MoveCamera(cameraUpdate);

                    MarkerOptions marker1 = new MarkerOptions();
                    marker1.SetPosition(yourLoc);
                    Map.AddMarker(marker1);
                }
            }
        }

        /// <summary>
        /// Builds one card with two parallel HTML columns, one line per weekday from Monday to
        /// Sunday, and today's line in bold.
        /// </summary>
        private void populateOpeningHoursCard(SelmeTia.Api.Pharmacy pharmacy)
        {
            var cardsContainer = View.FindViewById<ViewGroup>(Resource.Id.llPharmacyCards);

            var openingHoursCard = Activity.LayoutInflater.Inflate(Resource.Layout.pharmacy_info_card_opening_times, cardsContainer, false);
            BitmapHelpers.FilterColorImageView(Activity, openingHoursCard.FindViewById<ImageView>(Resource.Id.imgCard), Resource.Color.pinky_grey);
            TextView times = openingHoursCard.FindViewById<TextView>(Resource.Id.txtOpeningHoursTimes);
            TextView days = openingHoursCard.FindViewById<TextView>(Resource.Id.txtOpeningHoursDays);

            // Monday maps to 0, matching the Monday-first order of days_strings and the item.Day
            // indices.
            var selectedDay = DateTime.Now.DayOfWeek.ToIntWithMondayAs0();

            if (pharmacy.OpeningHours != null && pharmacy.OpeningHours.Count > 0)
            {
                // Tracks which days already have a time range, so a second range for that day is
                // appended instead of overwriting the first.
                bool[] addedDay = new bool[7];

                string[] days_strings = new string[] {
                    Context.GetString(Resource.String.X_mon),
                    Context.GetString(Resource.String.X_tue),
                    Context.GetString(Resource.String.X_wed),
                    Context.GetString(Resource.String.X_thu),
                    Context.GetString(Resource.String.X_fri),
                    Context.GetString(Resource.String.X_sat),
                    Context.GetString(Resource.String.X_sun)
                };

                // Every day starts as "closed"; days with no entry in OpeningHours keep that text.
                string[] times_list = new string[days_strings.Count()];
                for (int i = 0; i < times_list.Count(); i++)
                {
                    times_list[i] = Context.GetString(Resource.String.X_closed);
                }

                // item.Day is used directly as an index, so it must be in 0..6.
                for (int i = 0; i < pharmacy.OpeningHours.Count; i++)
                {
                    var item = pharmacy.OpeningHours.ElementAt(i);

                    if (item.WholeDayOpen)
                    {
                        // Whole-day entries do not set addedDay, so a later time range for the
                        // same day replaces this text.
                        times_list[item.Day] = Context.GetString(Resource.String.X_whole_day_open);
                        continue;
                    }
                    else
                    {
                        // Drops the last three characters, for example "08:30:00" becomes "08:30".
                        var open = item.Open.Remove(item.Open.Length - 3);
                        var close = item.Close.Remove(item.Close.Length - 3);

                        if (addedDay[item.Day])
                        {
                            // Adding a break to the day label keeps both columns on the same row
                            // count. For example, Monday 08:30–12:00 and 13:00–17:30 gives
                            // "ma<br/>" beside "08:30 - 12:00<br/>13:00 - 17:30".
                            days_strings[item.Day] += "<br/>";
                            times_list[item.Day] += "<br/>" + open + " - " + close;
                            continue;
                        }

                        addedDay[item.Day] = true;
                        times_list[item.Day] = open + " - " + close;
                    }
                }

                String days_joined = "";
                String times_joined = "";

                for (int i = 0; i < days_strings.Count(); i++)
                {
                    if (i > 0)
                    {
                        days_joined += "<br/>";
                        times_joined += "<br/>";
                    }

                    // Wraps today's day name and hours in bold tags.
                    if(selectedDay == i)
                    {
                        days_joined += "<b>";
                        times_joined += "<b>";
                    }
                    days_joined += days_strings[i];
                    times_joined += times_list[i];
                    if (selectedDay == i)
                    {
                        days_joined += "</b>";
                        times_joined += "</b>";
                    }
                }

                // The view bound as times receives the day names, and the view bound as days
                // receives the hours.
                times.TextFormatted = Html.FromHtml(days_joined);
                days.TextFormatted = Html.FromHtml(times_joined);
            }
            else {
                // With no opening hours the card shows a single "not available" text, and the
                // second column is hidden.
                times.Text = Context.GetString(Resource.String.X_information_not_available);
                days.Visibility = ViewStates.Gone;
            }

            cardsContainer.AddView(openingHoursCard);
        }

        /// <summary>
        /// Tab-shown hook from TabbedInterface; this page does nothing when shown.
        /// </summary>
        public void Showed()
        {

        }
    }
}
