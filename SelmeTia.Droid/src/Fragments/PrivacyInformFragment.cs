/*
 * Shows a privacy notice with an icon, a title, a body and a button that opens the privacy policy
 * in WebActivity. A target decides what content is loaded. NewInstance sets the target, and it is
 * saved to and restored from the instance state so it survives recreation. After the views are
 * found, InitiateByTarget loads the content for the current target.
 */
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Helpers;
using Android.Views;

namespace SelmeTia.Droid.Fragments
{
	public class PrivacyInformFragment : Fragment
	{
		public enum PrivacyInformTarget
		{
			Adherence
		}

		private PrivacyInformTarget _target;

		private ImageView _topIcon;
		private TextView _titleTextView;
		private TextView _bodyTextView;
		private Button _customButton;
		private Button _privacyButton;

		public static PrivacyInformFragment NewInstance(PrivacyInformTarget target)
		{
			return new PrivacyInformFragment(target);
		}

		/// <summary>
		/// Private, so callers go through NewInstance; the target is set only here or restored in
		/// OnCreate.
		/// </summary>
		private PrivacyInformFragment(PrivacyInformTarget target)
		{
			_target = target;
		}

		/// <summary>
		/// Used when the system recreates the fragment; the target then comes from the saved
		/// bundle, or stays Adherence, the enum's first value, if none was saved.
		/// </summary>
		public PrivacyInformFragment()
		{
		}

		public override void OnSaveInstanceState(Bundle outState)
		{
			// Saved as its integer value and cast back in OnCreate.
			outState.PutInt("target", (int)_target);
			base.OnSaveInstanceState(outState);
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			if(savedInstanceState != null)
			{
				_target = (PrivacyInformTarget)savedInstanceState.GetInt("target");
			}
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View v = inflater.Inflate(Resource.Layout.fragment_privacy_inform, container, false);

			_topIcon = v.FindViewById<ImageView>(Resource.Id.topIcon);
			_titleTextView = v.FindViewById<TextView>(Resource.Id.textViewTitle);
			_bodyTextView = v.FindViewById<TextView>(Resource.Id.textViewBody);
			_customButton = v.FindViewById<Button>(Resource.Id.button);
			_privacyButton = v.FindViewById<Button>(Resource.Id.buttonPrivacy);

			_privacyButton.Visibility = ViewStates.Visible;
			_privacyButton.Click += (s, e) =>
			{
				Intent privacyIntent = WebActivity.NewIntent(Context, "Privacy Policy", "https://selmetia.example/privacy?utm_campaign=inapp&utm_medium=app&utm_source=selmetia_v1");
				StartActivity(privacyIntent);
			};
			BitmapHelpers.ColorButtonDrawables(Context, _privacyButton, Resource.Color.colorPrimary);

			InitiateByTarget();

			return v;
		}

		private void InitiateByTarget()
		{
			// Every target, Adherence included, goes to the default branch and LoadDefaults.
			switch(_target)
			{
				default :
				{
					LoadDefaults();
					break;
				}
			}
		}


		private void LoadDefaults()
		{

		}
	}
}
