/*
 * Shows a document from the URL passed at creation. It loads the document through an online
 * document viewer in a WebView, and SelmeTiaWebviewClient is given the progress bar.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;
using SelmeTia.Droid.Helpers;

namespace SelmeTia.Droid.Fragments
{
	public class LeafletFragment : Fragment
	{
		string _url;
		private const string KEY_URL = "url";
		/// <summary>
		/// The URL and title go into the arguments bundle, so they are still there when the system
		/// recreates the fragment through the empty constructor.
		/// </summary>
		public static LeafletFragment NewInstance(string url, string title)
		{
			LeafletFragment fragment = new LeafletFragment();
			Bundle args = new Bundle();
			args.PutString(KEY_URL, url);
			args.PutString("title", title);
			fragment.Arguments = args;
			return fragment;
		}

		public LeafletFragment()
		{

		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// Reads the URL from the arguments each time the view is built.
			_url = Arguments.GetString(KEY_URL);
			View v = inflater.Inflate(Resource.Layout.fragment_leaflet, container, false);

			var progressBar = v.FindViewById<ProgressBar>(Resource.Id.progressBar);
			var webView = v.FindViewById<Android.Webkit.WebView>(Resource.Id.webview);
			webView.Settings.JavaScriptEnabled = true;
			webView.SetWebViewClient(new SelmeTiaWebviewClient(Activity, progressBar, false));
			webView.LoadUrl("https://docs.google.com/gview?embedded=true&url=" + _url);
			return v;
		}
	}
}
