/*
 * Gathers small Android UI helpers behind a lazily created single instance, though most of them
 * are static and need no instance. They fetch colours with a fallback, hide the soft keyboard,
 * size views in dp and drive the counter badge on a navigation menu item. They also fill feature
 * and pharmacy promotion views, the latter from remote-config data with a default for icons that
 * cannot be found. The rest adjust colour alpha, show or hide the main floating action menu,
 * append HTML line breaks, convert dp to pixels and set icons named after enum values.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Views.InputMethods;
using System;
using Java.Security;
using Javax.Security.Auth;
using Android.Widget;
using SelmeTia.Api;
using Android.Preferences;
using SelmeTia.Models.UserDB;
using SelmeTia.Models.Intakes;
using Android.Graphics.Drawables;
using Android.Support.V4.Content;
using Android.Content.PM;
using Newtonsoft.Json;
using Android.Support.Design.Widget;
using SelmeTia.Models;

namespace SelmeTia.Droid.Helpers
{
	public class ResourceHelper
	{
		private static readonly object SyncObj = new object();

		private static ResourceHelper _rh;
		public static ResourceHelper GetInstance
		{
			get
			{
				// Double-checked locking: the inner null test stops two threads that both passed
				// the outer test from each creating an instance.
				if (_rh == null)
				{
					lock (SyncObj)
					{
						if (_rh == null)
						{
							_rh = CreateResourceHelper();
						}
					}
				}
				return _rh;
			}
		}

		private ResourceHelper()
		{
		}

		private static ResourceHelper CreateResourceHelper()
		{
			return new ResourceHelper();
		}

		/// <summary>
		/// Any failure in the lookup is reported to CrashReporting and 0 is returned, which as an
		/// ARGB int is fully transparent black.
		/// </summary>
		public static int GetColorInt(Context context, int resourceId)
		{
			int color = 0;
			try
			{
				color = ContextCompat.GetColor(context, resourceId);
			}
			catch (Exception e)
			{
				CrashReporting.Instance.Report(context, e);
			}

			return color;
		}

		public Android.Graphics.Color GetColor(Context context, int resourceId)
		{
			return new Android.Graphics.Color(GetColorInt(context, resourceId));
		}
		public static void HideKeyboard(Activity activity)
		{
			// Check if no view has focus:
			View view = activity?.CurrentFocus;
			// Does nothing when activity is null or no view has focus, since the window token
			// comes from the focused view.
			if (view != null)
			{
				InputMethodManager imm = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
				imm.HideSoftInputFromWindow(view.WindowToken, 0);
			}
		}
		/// <summary>
		/// Only positive sizes are treated as dp and converted; zero and negative values pass
		/// through, so MATCH_PARENT (-1) and WRAP_CONTENT (-2) keep their layout meaning.
		/// </summary>
		public void SetViewSize(View view, int width, int height)
		{
			var layoutParams = view.LayoutParameters;

			// Convert dp to pixels
			if (width > 0)
			{
				width = BitmapHelpers.dpToPx(view.Context, width);
			}
			if (height > 0)
			{
				height = BitmapHelpers.dpToPx(view.Context, height);
			}

			layoutParams.Width = width;
			layoutParams.Height = height;
			view.LayoutParameters = layoutParams;
		}

	
		public static void SetMenuCounter(Android.Support.Design.Widget.NavigationView NavigationView, int itemId, int count, bool showCount = true)
		{
			// A missing item is logged and ignored instead of failing on the lookup below.
			if (NavigationView.Menu.FindItem(itemId) == null)
			{
				Logger.Log("NO MENU ITEM FOUND");
				return; 
			}
			View view = NavigationView.Menu.FindItem(itemId).ActionView;

			// A count of 0 hides the badge view; any other count, negative ones included, shows
			// it.
			if (count == 0)
			{
				view.Visibility = ViewStates.Gone;
			}
			else
			{
				view.Visibility = ViewStates.Visible;
				TextView textView = view.FindViewById<TextView>(Resource.Id.view_counter);
				if (textView == null) { return; }
				// With showCount false the badge stays visible but shows no text.
				textView.Text = showCount ? count.ToString() : "";
			
			}
		}

        public void PopulateFeatDescriptorView(String titleText, String bodyText, String buttonText, int iconId, View view, Context context, int colorId = Resource.Color.selmeTiaGreen)
		{
			view.FindViewById<TextView>(Resource.Id.feature_titleText).Text = titleText;
			view.FindViewById<TextView>(Resource.Id.feature_bodyText).Text = bodyText;

			var feature_button = view.FindViewById<Button>(Resource.Id.feature_actionButton);
			// A null buttonText hides the action button; an empty string keeps it visible with no
			// label.
			if (buttonText == null)
			{
				feature_button.Visibility = ViewStates.Gone;
			}
			else 
			{
				feature_button.Text = buttonText;
            }
		}

        public void PopulateSelmeTiaPharmacyUSPViewForOrderTab(View view, Context context)
        {
            AnalyticsSDkHelper.Instance.LogEvent("pharmacyUSPOrderView_shown");

            var PharmacyUSPPageData = RemoteconfigHelper.GetSelmeTiaPharmacyUSPPageData();
            var latterAanvragenButton = view.FindViewById<Button>(Resource.Id.btn_letterAanvragen);
            // Null page data leaves the layout's own texts and button state in place, but the
            // click handler below is still attached.
            if (PharmacyUSPPageData != null)
            {
                view.FindViewById<TextView>(Resource.Id.pharmacy_infotext_headerText).Text = PharmacyUSPPageData.headerTextForOrdersPage;
                view.FindViewById<TextView>(Resource.Id.pharmacy_infotext_bodyText).Text = PharmacyUSPPageData.headerSubTextForOrdersPage;
                view.FindViewById<Button>(Resource.Id.btn_letterAanvragen).Text = PharmacyUSPPageData.primaryAction.title;
	
				var imgIcon = view.FindViewById<ImageView>(Resource.Id.pharmacy_infotext_imgIcon);

				var icon = ContextCompat.GetDrawable(context, Resource.Drawable.user_selection);
				imgIcon.SetImageDrawable(icon);
                latterAanvragenButton.Text = PharmacyUSPPageData.primaryAction.title;

                if (PharmacyUSPPageData.primaryAction.visibility)
                {
                    latterAanvragenButton.Visibility = ViewStates.Visible;
                }
                else
                {
                    latterAanvragenButton.Visibility = ViewStates.Gone;
                }
            }

            // Added with +=, once for each call, and opens the pharmacy subscription screen.
            latterAanvragenButton.Click += delegate 
            {
                var intent = new Intent(context, typeof(Components.Pharmacy.PharmacySubscriptionActivity));
                context.StartActivity(intent);
            };
            
        }

        public void PopulateSelmeTiaPharmacyUSPView(View view, Context context)
        {
            AnalyticsSDkHelper.Instance.LogEvent("pharmacyUSPView_shown");

            var PharmacyUSPPageData = RemoteconfigHelper.GetSelmeTiaPharmacyUSPPageData();
           
            if (PharmacyUSPPageData != null)
            {
                view.FindViewById<TextView>(Resource.Id.Pharmacy_USP_HeaderText).Text = PharmacyUSPPageData.headerText;

                view.FindViewById<TextView>(Resource.Id.pharmacy_USP1_titleText).Text = PharmacyUSPPageData.usp1.title;
                view.FindViewById<TextView>(Resource.Id.pharmacy_USP1_bodyText).Text = PharmacyUSPPageData.usp1.body;
                // The icon name from remote config is looked up as a drawable in a fixed package;
                // GetIdentifier returns 0 when no such drawable exists, and then the default icon
                // is used.
                var ident1 = context.Resources.GetIdentifier(PharmacyUSPPageData.usp1.icon, "drawable", "nl.gartaNia.selmeTia");

                if (ident1 == 0) //if ident does not find an icon, pick default.
                {
                    ident1 = Resource.Drawable.user_selection;
                }
    
                view.FindViewById<ImageView>(Resource.Id.pharmacy_USP1_icon).SetImageDrawable(context.GetDrawable(ident1));



                view.FindViewById<TextView>(Resource.Id.pharmacy_USP2_titleText).Text = PharmacyUSPPageData.usp2.title;
                view.FindViewById<TextView>(Resource.Id.pharmacy_USP2_bodyText).Text = PharmacyUSPPageData.usp2.body;
                var ident2 = context.Resources.GetIdentifier(PharmacyUSPPageData.usp2.icon, "drawable", "nl.gartaNia.selmeTia");
                if (ident2 == 0)
                {
                    ident2 = Resource.Drawable.user_selection;
                }
                view.FindViewById<ImageView>(Resource.Id.pharmacy_USP2_icon).SetImageDrawable(context.GetDrawable(ident2));

                view.FindViewById<TextView>(Resource.Id.pharmacy_USP3_titleText).Text = PharmacyUSPPageData.usp3.title;
                view.FindViewById<TextView>(Resource.Id.pharmacy_USP3_bodyText).Text = PharmacyUSPPageData.usp3.body;
                var ident3 = context.Resources.GetIdentifier(PharmacyUSPPageData.usp3.icon, "drawable", "nl.gartaNia.selmeTia");
                if (ident3 == 0)
                {
                    ident3 = Resource.Drawable.user_selection;
                }
                view.FindViewById<ImageView>(Resource.Id.pharmacy_USP3_icon).SetImageDrawable(context.GetDrawable(ident3));

                var btn_primairyAction = view.FindViewById <Button>(Resource.Id.btn_letterAanvragen);
                if(PharmacyUSPPageData.primaryAction.visibility)
                {
                    btn_primairyAction.Visibility = ViewStates.Visible;
                    btn_primairyAction.Text = PharmacyUSPPageData.primaryAction.title;
                }
                else
                {
                    btn_primairyAction.Visibility = ViewStates.Gone;
                }


                var btn_secondaryAction = view.FindViewById<Button>(Resource.Id.btn_pharmacy_USP_secondaryAction);
                // The secondary button is only shown or hidden here; this method attaches no click
                // handler to it.
                if (PharmacyUSPPageData.secondayAction.visibility)
                {
                    btn_secondaryAction.Visibility = ViewStates.Visible;
                    btn_secondaryAction.Text = PharmacyUSPPageData.secondayAction.title;

                    


                }
                else
                {
                    btn_secondaryAction.Visibility = ViewStates.Gone;
                }

            }
        }

        public static int AdjustAlpha(int color, float factor)
        {
            // Scales only alpha and keeps RGB. Math.Round rounds halves to even, so alpha 255 with
            // factor 0.5 gives 127.5, which becomes 128.
            var alpha = (int) Math.Round(Android.Graphics.Color.GetAlphaComponent(color) * factor);
            var red = Android.Graphics.Color.GetRedComponent(color);
            var green = Android.Graphics.Color.GetGreenComponent(color);
            var blue = Android.Graphics.Color.GetBlueComponent(color);
            return (int)Android.Graphics.Color.Argb(alpha, red, green, blue);
        }


        public void ShowMainFabButton(Activity activity, bool animate = false)
		{
            var fab = activity.FindViewById<Clans.Fab.FloatingActionMenu>(Resource.Id.main_actions_menu);
            fab.ShowMenu(animate);
		}

		public void HideMainFabButton(Activity activity, bool animate = false)
		{
            var fab = activity.FindViewById<Clans.Fab.FloatingActionMenu>(Resource.Id.main_actions_menu);
            fab.HideMenu(animate);
        }

		public static void AddBreakLineHtml(ref string text, bool force = false)
		{
			// The non-short-circuit | evaluates both sides. A null text with force true becomes
			// "<br>", because C# concatenation treats null as empty.
			if (!string.IsNullOrEmpty(text) | force)
			{
				text += "<br>";
			}
		}

		public static int DpToPixels(Context context, int wantedDp)
		{
			var scale = context.Resources.DisplayMetrics.Density;
			// Adding 0.5 before the cast rounds to the nearest pixel for positive values: 3 dp at
			// density 1.5 is 4.5 + 0.5 = 5 pixels, and 10 dp at 2.625 is 26.25 + 0.5, cut to 26.
			return (int)(wantedDp * scale + 0.5f);
		}

        public static void SetIcon(ImageView imgIcon, IconType icon, bool includeColorFilter = true)
        {
            // The enum member name in lower case must equal a drawable name in the app's package;
            // if none exists, GetIdentifier returns 0.
            var ident = imgIcon.Context.Resources.GetIdentifier(
                icon.ToString().ToLower(), "drawable", imgIcon.Context.PackageName);
            imgIcon.SetImageResource(ident);
            
            // The icon is tinted with the app's green unless includeColorFilter is false.
            if (includeColorFilter)
            {
                BitmapHelpers.FilterColorImageView(imgIcon.Context, imgIcon, Resource.Color.selmeTiaGreen);
            }
        }
	}
}
