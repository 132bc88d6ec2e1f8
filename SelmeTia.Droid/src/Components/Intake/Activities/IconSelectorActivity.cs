/*
 * Shows a grid of every IconType that has a drawable and returns the tapped one to the caller as
 * the activity result. OnCreate builds a map from drawable to icon and hands it to
 * IconSelectorAdapter. A tap reads the icon and the item id at that position from the adapter,
 * puts both in the result intent and finishes. The Home button finishes with Canceled instead.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.Intake.Adapters;
using SelmeTia.Droid.Helpers;
using SelmeTia.Models.Intakes;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace SelmeTia.Droid.Components.Intake.Activities
{
    /// <summary>
    /// The choice of an intake moment's icon. Returns "IconType" (the name of the <see cref="IconType"/>) and
    /// "Id" (its drawable).
    /// </summary>
    [Activity(Label = "Kies een icoon", ScreenOrientation = ScreenOrientation.Portrait)]
    public class IconSelectorActivity : SelmeTiaSecureActivity
    {
        /// <summary>
        /// Kept as a field so that IconSelected can map a grid position back to its icon and item
        /// id.
        /// </summary>
        private IconSelectorAdapter _adapter;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_icon_selector);

            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.Title = "Kies een icoon";
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);

            // drawable → icon, for every icon a moment can have
            var icons = new Dictionary<int, IconType>();
            // Keyed by drawable: an icon whose drawable is 0 is left out, and when icons share a
            // drawable only the first in enum order is kept, so every cell shows a distinct image.
            // For example, if icons A and B both give drawable X, only A appears.
            foreach (IconType icon in Enum.GetValues(typeof(IconType)))
            {
                var drawable = BitmapHelpers.GetResourceDrawable(this, icon);
                if (drawable != 0 && !icons.ContainsKey(drawable))
                {
                    icons.Add(drawable, icon);
                }
            }

            _adapter = new IconSelectorAdapter(this, icons);
            var grid = FindViewById<GridView>(Resource.Id.gvIcons);
            grid.Adapter = _adapter;
            grid.ItemClick += (sender, e) => IconSelected(e.Position);
        }

        private void IconSelected(int position)
        {
            var data = new Intent();
            data.PutExtra("IconType", _adapter.GetIconType(position).ToString());
            // The adapter's long item id is narrowed to int for the "Id" extra; which value that
            // is for a position is decided by IconSelectorAdapter.
            data.PutExtra("Id", (int)_adapter.GetItemId(position));
            SetResult(Result.Ok, data);
            Finish();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                SetResult(Result.Canceled);
                Finish();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
