/*
 * Shows a stock-warning dialog for a user product on the currently active activity. The negative
 * button opens that product's stock screen and the positive button opens the shop address in a
 * viewer. Nothing is shown when there is no active activity, or when the main activity is showing
 * the home fragment in its content frame.
 */
using Android.Content;
using SelmeTia.Droid.App;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.Intake.Fragments;
using SelmeTia.Droid.Components.Medicine.Activities;
using SelmeTia.Models.UserDB;
using SelmeTia.Util;
using AlertDialog = Android.App.AlertDialog;

namespace SelmeTia.Droid.Helpers
{
	public static class StockHelper
	{
		public static void StockLeft(MedApplication applicationContext, Models.UserDB.UserProduct userProduct, string title, string message)
		{
			// If the application or its active activity is null, nothing is posted and the call
			// does nothing.
			applicationContext?.ActiveActivity?.RunOnUiThread(() =>
				{
					if(applicationContext.ActiveActivity is SelmeTiaActivity selmeTiaActivity &&  selmeTiaActivity.SupportFragmentManager.FindFragmentById(Resource.Id.content_frame) is HomeFragment)
					{
						return;
					}

					// ActiveActivity is read again inside the posted action because it may have
					// changed or become null before the action runs.
					Android.App.Activity currentActivity = applicationContext.ActiveActivity;

					if(currentActivity == null)
					{
						return;
					}

					new AlertDialog.Builder(currentActivity)
							.SetTitle(title)
							.SetMessage(message)
							.SetNegativeButton(Resource.String.stocklimitreached_dialog_gotostock, delegate(object sender, DialogClickEventArgs e)
							{
								(sender as AlertDialog).Dismiss();
								Intent productStockIntent = new Intent(currentActivity, typeof(ProductStockActivity));
								// The stock screen receives the product id under the
								// USERPRODUCT_ID extra.
								productStockIntent.PutExtra("USERPRODUCT_ID", userProduct.Id);
								currentActivity.StartActivity(productStockIntent);
							})
							.SetPositiveButton(currentActivity.Resources.GetString(Resource.String.setmedstock_gotoshop), delegate(object sender, DialogClickEventArgs e)
							{
								(sender as AlertDialog).Dismiss();
								// The shop path comes from AppUri and is opened through
								// ACTION_VIEW by whatever app handles that Uri.
								string shopURL = AppUri.EnumToPath(PathOptions.ShopWebview);
								Intent intent = new Intent();
								intent.SetAction(Intent.ActionView);
								intent.SetData(Android.Net.Uri.Parse(shopURL));
								currentActivity.StartActivity(intent);
							})
							.Show();
				}
			);
		}
	}
}
