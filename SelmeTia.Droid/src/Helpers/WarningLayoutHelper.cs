/*
 * Adds collapsible warning bars to a container view and removes them by tag. A tag list stops the
 * same warning from being added twice. Each inflated view carries its tag so it can be found again
 * for removal. SetBatterySaverWarning decides whether the battery-saver bar should appear, builds
 * it with WarningLayout.Builder and adds or removes it. Its dialog can set a hide flag and then
 * re-run that decision.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;
using SelmeTia.LocalCodeDelegates;

namespace SelmeTia.Droid.Helpers
{
	public class WarningLayoutHelper
	{
		private ViewGroup mContainer;
		private Context mContext;
		private List<string> mWarningLayoutTags;

		public WarningLayoutHelper(Context context, ViewGroup container)
		{
			mContainer = container;
			mContext = context;
			mWarningLayoutTags = new List<string>();
		}

		public void Refresh()
		{
			mContainer.RefreshDrawableState();
		}

		public void AddWarning(WarningLayout warningLayout)
		{
			// A repeated tag is ignored completely, so adding again with new texts does not update
			// a bar that is already shown.
			if (mWarningLayoutTags.Contains(warningLayout.Tag))
			{
				return;
			}

			View layout = ((LayoutInflater)mContext.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.layout_warning, null);
			// The view tag is what lets RemoveWarning find this view through FindViewWithTag.
			layout.Tag = warningLayout.Tag;
			ImageView collapseButton = (ImageView)layout.FindViewById(Resource.Id.imgCollapseArrow);
			ImageView iconImageView = (ImageView)layout.FindViewById(Resource.Id.imgIcon);
			ViewGroup layoutSubtitle = (ViewGroup)layout.FindViewById(Resource.Id.layoutSubtitle);
			TextView title = (TextView)layout.FindViewById(Resource.Id.lblSubtitle_3);
			TextView subtitle = (TextView)layout.FindViewById(Resource.Id.lblSubtitle_2);
			TextView linkDescription = (TextView)layout.FindViewById(Resource.Id.lblSubtitle);
			View titleContainer = layout.FindViewById(Resource.Id.layoutSubtitle3);

			layout.SetBackgroundColor(warningLayout.BackgroundColor);
			iconImageView.SetImageDrawable(warningLayout.Icon);
			// The text color also tints the icon and the collapse arrow.
			iconImageView.SetColorFilter(warningLayout.TextColor);
			collapseButton.SetColorFilter(warningLayout.TextColor);
			title.Text = warningLayout.Title;
			title.SetTextColor(warningLayout.TextColor);
			subtitle.Text = warningLayout.SubTitle;
			subtitle.SetTextColor(warningLayout.TextColor);
			linkDescription.Text = warningLayout.LinkDescription;
			linkDescription.SetTextColor(warningLayout.TextColor);

			titleContainer.Click += delegate
			{
				Android.Graphics.Drawables.Drawable drawable;
				// Collapsed defaults to true, so the first tap shows the subtitle area with an up
				// arrow and the next tap hides it again.
				if (warningLayout.Collapsed)
				{
					layoutSubtitle.Visibility = ViewStates.Visible;
					drawable = ContextCompat.GetDrawable(mContext, Resource.Drawable.arrow_up_float);
				}
				else
				{
					layoutSubtitle.Visibility = ViewStates.Gone;
					drawable = ContextCompat.GetDrawable(mContext, Resource.Drawable.arrow_down_float);
				}

				collapseButton.SetImageDrawable(drawable);
				warningLayout.Collapsed = !warningLayout.Collapsed;
			};

			layoutSubtitle.Click += delegate
			{
				// Tapping the subtitle area runs the warning's action if one was set, and
				// otherwise does nothing.
				warningLayout.OnClick?.Invoke();
			};

			mContainer.AddView(layout);
			// The tag is recorded only after the view is added, so the list stays in step with
			// what the container holds.
			mWarningLayoutTags.Add(warningLayout.Tag);
		}

		public void RemoveWarning(string tag)
		{
			if (mWarningLayoutTags.Count == 0)
			{
				return;
			}
			// Every entry equal to the tag is removed, and then a matching view is removed if the
			// container still holds one.
			mWarningLayoutTags.RemoveAll(t => t == tag);

			View warningLayout = mContainer.FindViewWithTag(tag);
			if (warningLayout != null)
			{
				mContainer.RemoveView(warningLayout);
			}
		}

		public void SetBatterySaverWarning(bool isOnHomeScreen)
		{
			// The hide flag h is read first, and the bar is removed when (not h) XOR
			// isOnHomeScreen is true. On the home screen with h false, true XOR true is false, so
			// the bar is shown. Off the home screen with h false, true XOR false is true, so it is
			// removed. The bar is also removed when there are no prescription ids or when the app
			// already ignores battery optimizations.
			if (!(LocalKeyValueStore.GetBool("LOCAL_PREFS_KEY_HIDE_BATTERY_SAVER_BAR") ?? false) ^ isOnHomeScreen ||
					!Models.UserDB.Schedule.Prescription.GetAllIDs().Any() ||
					BatteryOptimizationHelper.IsIgnoringBatteryOptimizations(mContext))
			{
				RemoveWarning(WarningLayout.BATTERY_SAVER_WARNING);
				return;
			}

			// The home screen uses the no-intake texts, and other screens use the generic texts.
			string title = mContext.GetString(isOnHomeScreen ? Resource.String.batterysaver_nointakewarning_title : Resource.String.batterysaver_genericwarning_title);
			string subtitle = mContext.GetString(isOnHomeScreen ? Resource.String.batterysaver_nointakewarning_subtitle : Resource.String.batterysaver_genericwarning_subtitle);

			WarningLayout warning = new WarningLayout.Builder(mContext)
					.SetTag(WarningLayout.BATTERY_SAVER_WARNING)
					.SetTitle(title)
					.SetSubTitle(subtitle)
					.SetLinkDescription(mContext.GetString(Resource.String.batterysaver_warning_link))
					.SetTextColor(ContextCompat.GetColor(mContext, Resource.Color.accentColor_red))
					.SetClickAction(() => OpenBatterySaverDialog(isOnHomeScreen))
					.SetBackgroundColor(ContextCompat.GetColor(mContext, Resource.Color.appBackground_intakes_red))
					.SetIcon(Resource.Drawable.danger_icon)
					.Build();

			// When the bar already exists, AddWarning ignores this call, and Refresh only
			// refreshes the container's drawable state.
			AddWarning(warning);
			Refresh();
		}

		private void OpenBatterySaverDialog(bool isOnHomeScreen)
		{
			AlertDialog.Builder builder = new AlertDialog.Builder(mContext)
											.SetTitle(Resource.String.batterysaver_warning_dialog_title)
											.SetMessage(Resource.String.batterysaver_warning_dialog_content)
											.SetPositiveButton(Resource.String.batterysaver_warning_dialog_positive, delegate (object sender, DialogClickEventArgs args)
											{
												Intent intent = new Intent();
												// Opens the system list of battery-optimization
												// settings and not a request for this app alone.
												intent.SetAction(Android.Provider.Settings.ActionIgnoreBatteryOptimizationSettings);
												mContext.StartActivity(intent);
											});

			if (isOnHomeScreen)
			{
				builder.SetNegativeButton(Resource.String.batterysaver_warning_dialog_negative, delegate
				{
					// Sets the hide flag and then re-evaluates. With isOnHomeScreen true and h now
					// true, false XOR true is true, so the bar is removed.
					LocalKeyValueStore.SetBool("LOCAL_PREFS_KEY_HIDE_BATTERY_SAVER_BAR", true);
					SetBatterySaverWarning(isOnHomeScreen);
				});
			}

			builder.Show();
		}
	}
}
