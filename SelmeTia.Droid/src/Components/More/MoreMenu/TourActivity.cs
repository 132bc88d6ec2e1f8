using Android.App;
using Android.OS;
using Android.Views;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Fragments;

namespace SelmeTia.Droid.Components.More.MoreMenu
{
    /// <summary>
    /// The tours of the app (More menu, "Aan de slag"): hosts <see cref="TourFragment"/>.
    /// </summary>
    [Activity(Label = "TourActivity")]
    public class TourActivity : SelmeTiaSecureActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.LayoutGenericFragmentHost);

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetTitle(Resource.String.more_tour);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);

            if (SupportFragmentManager.FindFragmentById(Resource.Id.fragmentContainer) == null)
            {
                var transaction = SupportFragmentManager.BeginTransaction();
                transaction.Add(Resource.Id.fragmentContainer, new TourFragment());
                transaction.CommitAllowingStateLoss();
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
