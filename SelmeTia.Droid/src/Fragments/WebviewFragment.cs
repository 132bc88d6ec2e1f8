using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;
using SelmeTia.Droid.Helpers;

namespace SelmeTia.Droid.Fragments
{
	/// <summary>
	/// A web page in the app. Links on it open in the same view when <c>followLinks</c> is set, otherwise in the app that handles them.
	/// </summary>
	public class WebviewFragment : Fragment
	{
		private const string KEY_URL = "url";
		private const string KEY_TITLE = "title";
		private const string KEY_FOLLOW_LINKS = "follow_links";

		private const string PRICE_URL = "https://www.medicijnkosten.nl/zoeken?trefwoord=RVG%20";

		public static WebviewFragment NewInstance(string url, string title, bool followLinks)
		{
			WebviewFragment fragment = new WebviewFragment();
			Bundle args = new Bundle();
			args.PutString(KEY_URL, url);
			args.PutString(KEY_TITLE, title);
			args.PutBoolean(KEY_FOLLOW_LINKS, followLinks);
			fragment.Arguments = args;
			return fragment;
		}

		/// <summary>
		/// The costs of a medicine (by its RVG registration number) on medicijnkosten.nl.
		/// </summary>
		public static WebviewFragment PriceInstance(string rvg)
		{
			// The RVG number is appended after "RVG%20" (an encoded space) without escaping.
			// "12345" gives "...trefwoord=RVG%2012345".
			return NewInstance(PRICE_URL + rvg, "Medicijnkosten", true);
		}

		/// <summary>
		/// The system recreates the fragment through this constructor and restores Arguments. All
		/// state therefore lives in the bundle, never in fields.
		/// </summary>
		public WebviewFragment()
		{

		}

		private string Url => Arguments?.GetString(KEY_URL);

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View v = inflater.Inflate(Resource.Layout.fragment_leaflet, container, false);

			var progressBar = v.FindViewById<ProgressBar>(Resource.Id.progressBar);
			var webView = v.FindViewById<Android.Webkit.WebView>(Resource.Id.webview);
			webView.Settings.JavaScriptEnabled = true;
			// Missing arguments mean links are not followed.
			webView.SetWebViewClient(new SelmeTiaWebviewClient(Activity, progressBar, Arguments?.GetBoolean(KEY_FOLLOW_LINKS, false) ?? false));

			// Without a URL the view stays blank.
			if (!string.IsNullOrEmpty(Url))
			{
				webView.LoadUrl(Url);
			}

			return v;
		}
	}
}
