/*
 * Holds the look and text of one warning bar, filled in through a fluent nested Builder and
 * rendered by WarningLayoutHelper. The Tag identifies a bar: the helper uses it both as the view
 * tag and as its duplicate key.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V4.Content;

namespace SelmeTia.Droid.Helpers
{
	public class WarningLayout
	{
		public Color BackgroundColor { get; private set; }
		public Color TextColor { get; private set; }
		public Drawable Icon { get; private set; }
		public string Title { get; private set; }
		public string SubTitle { get; private set; }
		public string LinkDescription { get; private set; }
		public Action OnClick { get; private set; }
		/// <summary>
		/// This is the only public setter because WarningLayoutHelper flips the value every time
		/// the title row is tapped.
		/// </summary>
		public bool Collapsed { get; set; }
		public string Tag { get; private set; }

		public WarningLayout()
		{
		}

		/// <summary>
		/// These tag values are public static fields that are not read-only, so any code can
		/// reassign them.
		/// </summary>
		public static string DRIVABILITY_WARNING = "DRIVABILITY_WARNING";
		public static string NOTIFICATION_WARNING = "NOTIFICATION_WARNING";
		public static string BATTERY_SAVER_WARNING = "BATTERY_SAVER_WARNING";

		/// <summary>
		/// Starts from a red background, white text, the danger icon, empty strings, no click
		/// action, Collapsed set to true and an empty Tag, and each setter overrides one of these.
		/// </summary>
		public class Builder
		{
			private WarningLayout warningLayout;
			private Context context;

			public Builder(Context context)
			{
				this.context = context;
				warningLayout = new WarningLayout();
				warningLayout.BackgroundColor = new Color(ContextCompat.GetColor(context, Resource.Color.appBackground_intakes_red));
				warningLayout.TextColor = new Color(ContextCompat.GetColor(context, Resource.Color.text_white));
				warningLayout.Icon = ContextCompat.GetDrawable(context, Resource.Drawable.danger_icon);
				warningLayout.Title = "";
				warningLayout.SubTitle = "";
				warningLayout.OnClick = null;
				warningLayout.LinkDescription = "";
				warningLayout.Collapsed = true;
				warningLayout.Tag = "";
			}

			/// <summary>
			/// Returns the builder's own instance rather than a copy, so setters called after Build
			/// still change the returned object.
			/// </summary>
			public WarningLayout Build()
			{
				return warningLayout;
			}

			/// <summary>
			/// Takes a packed ARGB int, such as the value ContextCompat.GetColor returns.
			/// </summary>
			public Builder SetBackgroundColor(int argb)
			{
				warningLayout.BackgroundColor = new Color(argb);
				return this;
			}

			public Builder SetTextColor(int argb)
			{
				warningLayout.TextColor = new Color(argb);
				return this;
			}

			/// <summary>
			/// Loads the drawable at once using the context given to the constructor.
			/// </summary>
			public Builder SetIcon(int resourceId)
			{
				warningLayout.Icon = ContextCompat.GetDrawable(context, resourceId);
				return this;
			}

			public Builder SetTitle(string title)
			{
				warningLayout.Title = title;
				return this;
			}

			public Builder SetSubTitle(string subTitle)
			{
				warningLayout.SubTitle = subTitle;
				return this;
			}

			public Builder SetLinkDescription(string linkDescription)
			{
				warningLayout.LinkDescription = linkDescription;
				return this;
			}

			public Builder SetClickAction(Action onClick)
			{
				warningLayout.OnClick = onClick;
				return this;
			}

			public Builder SetTag(string tag)
			{
				warningLayout.Tag = tag;
				return this;
			}
		}
	}
}
