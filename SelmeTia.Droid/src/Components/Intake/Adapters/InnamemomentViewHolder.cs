/*
 * Holds one row's title, secondary title, time, add-new text, icon and alarm views, so they are
 * looked up once and reused.
 */
using System;
using Android.Views;
using Android.Widget;
namespace SelmeTia.Droid.Components.Intake.Adapters
{
    public class InnamemomentViewHolder : Java.Lang.Object
    {
        public TextView TxtTitle { get; set; }

        public TextView TxtTitleAm { get; set; }

        public TextView TxtTime { get; set; }

        public TextView AddNew { get; set; }

        public ImageView ImgIcon { get; set; }

        public ImageView ImgAlarm { get; set; }
    }
}
