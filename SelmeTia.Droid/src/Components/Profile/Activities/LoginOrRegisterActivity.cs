/*
 * Hosts LoginOrRegisterFragment for either account type, launched through NewIntent or through the
 * backup links declared on the class. The account type travels as an int extra, is cast back in
 * OnCreate and handed to the fragment. The same fragment reference later decides whether the back
 * button may close the screen.
 */
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Views.InputMethods;
using Android.Widget;
using SelmeTia.Api;
using SelmeTia.Droid.Components.Generic.Abstracts;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.Profile.Fragments;
using SelmeTia.ViewModels.Authentication;
using Xamarin.Essentials;

namespace SelmeTia.Droid.Components.Profile.Activities
{
	[Activity (
		Label = "SelmeTia",
		ParentActivity = typeof(SelmeTiaActivity),
		WindowSoftInputMode = Android.Views.SoftInput.AdjustResize,
        ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait
    )]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
        Categories = new[] { Android.Content.Intent.CategoryDefault },
        DataScheme = "selmetia",
        DataHost = "more",
        DataPathPrefix = "/backup")]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
        Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable },
        DataScheme = "https",
        DataHost = "open.selmetia.example",
        DataPathPrefix = "/backupsetup")]
	public class LoginOrRegisterActivity : SelmeTiaSecureActivity
    {
		private AbstractViewFragment fragment;
        private const string KeyAccountType = "KeyAccountType";
        // The enum is stored as its int value, and OnCreate reads it back under the same key.
        public static Intent NewIntent(Context context, AccountType type)
        {
            Intent intent = new Intent(context, typeof(LoginOrRegisterActivity));
            intent.PutExtra(KeyAccountType, (int) type);
            return intent;
        }
        
        protected override void OnCreate (Bundle bundle)
        {
            base.OnCreate (bundle);
        
            SetContentView (Resource.Layout.LayoutGenericFragmentHost);

            // A fragment restored after recreation is reused and keeps its own arguments, so the
            // extra is read only on a fresh start.
            fragment = SupportFragmentManager.FindFragmentById (Resource.Id.fragmentContainer) as AbstractViewFragment; 
            
            if(fragment == null)
            {
                // A launch without the extra, such as one from a link, reads 0 and casts it to
                // AccountType.
                AccountType type = (AccountType) Intent.GetIntExtra(KeyAccountType, 0);
                fragment = LoginOrRegisterFragment.NewInstance (type);
                
                SupportFragmentManager.BeginTransaction ()
                    .Add (Resource.Id.fragmentContainer, fragment)
                    .CommitAllowingStateLoss ();
            }
        }

        public override void OnBackPressed ()
		{
			// Back proceeds when the fragment allows it or when there is no fragment; a false
			// CanDismiss swallows the press.
			if (fragment?.CanDismiss ?? true) {
                base.OnBackPressed();
            }
        }
    }
}
