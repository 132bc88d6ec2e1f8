/*
 * Keeps references to the child views of calendar list rows, so adapters can fill a row without
 * searching its layout again. Each holder looks up its views once, in its constructor, by resource
 * ID. Any ID missing from the inflated layout leaves that property null. Four holders extend
 * RecyclerView.ViewHolder, and the day holder extends Java.Lang.Object instead. Only the first
 * holder wires a click handler.
 */
using System;

using Android.Views;
using Android.Widget;

using Android.Support.V7.Widget;
using SQLite;
using Android.Graphics;
using Java.Lang;
using Android.Support.V4.Content;
using Android.Support.V4.Graphics.Drawable;
using static Android.Support.V4.Graphics.Drawable.DrawableCompat;

namespace SelmeTia.Droid.Components.More.Modules.NEF
{
    public class RecyclerCalendarViewHolder : RecyclerView.ViewHolder
    {
        public TextView TxtMonth { get; set; }
        public TextView TxtYear { get; set; }
        public TextView TxtDate { get; set; }
        public ImageView ImgIntakes { get; set; }
        public ImageView ImgAttacks { get; set; }

        public RecyclerCalendarViewHolder(View itemView, EventHandler<int> OnClick) : base(itemView)
        {
            TxtMonth = itemView.FindViewById<TextView>(Resource.Id.txt_calendar_month);
            TxtYear = itemView.FindViewById<TextView>(Resource.Id.txt_calendar_year);
            TxtDate = itemView.FindViewById<TextView>(Resource.Id.calendar_txt_dia);
            ImgIntakes = itemView.FindViewById<ImageView>(Resource.Id.imgview_intakes);
            ImgAttacks = itemView.FindViewById<ImageView>(Resource.Id.imgview_attacks);
            // AdapterPosition is read when the click happens, not when the holder is built, so a
            // recycled holder reports the row it shows now. While a layout is pending this can be
            // RecyclerView.NoPosition (-1). A null OnClick fails only when the row is clicked.
            itemView.Click += (sender, args) => OnClick(sender, base.AdapterPosition);
        }
    }



    public class CalendarSectionViewHolder : RecyclerView.ViewHolder
    {
        public TextView TxtMonth { get; set; }
        public TextView TxtYear { get; set; }
        public CalendarSectionViewHolder(View itemView) : base(itemView)
        {
            TxtMonth = itemView.FindViewById<TextView>(Resource.Id.txt_calendar_month);
            TxtYear = itemView.FindViewById<TextView>(Resource.Id.txt_calendar_year);
        }
    }
    /// <summary>
    /// Uses the same month and year IDs as RecyclerCalendarViewHolder and
    /// CalendarSectionViewHolder.
    /// </summary>
    public class CalendarMonthViewHolder : RecyclerView.ViewHolder
    {
        public TextView TxtMonth { get; set; }
        public TextView TxtYear { get; set; }
        public TableLayout Tv_Month { get; set; }

        public CalendarMonthViewHolder(View itemView) : base(itemView)
        {
            TxtMonth = itemView.FindViewById<TextView>(Resource.Id.txt_calendar_month);
            TxtYear = itemView.FindViewById<TextView>(Resource.Id.txt_calendar_year);
        }
    }

    /// <summary>
    /// Holds the date, intake and attack views without the month and year headers.
    /// </summary>
    public class CalendarItemViewHolder : RecyclerView.ViewHolder
    {
        public TextView TxtDate { get; set; }
        public ImageView ImgIntakes { get; set; }
        public ImageView ImgAttacks { get; set; }
        public CalendarItemViewHolder(View itemView) : base(itemView)
        {
            TxtDate = itemView.FindViewById<TextView>(Resource.Id.calendar_txt_dia);
            ImgIntakes = itemView.FindViewById<ImageView>(Resource.Id.imgview_intakes);
            ImgAttacks = itemView.FindViewById<ImageView>(Resource.Id.imgview_attacks);
        }
    }

    /// <summary>
    /// Extends Java.Lang.Object rather than a view holder, so an instance can be passed to Java
    /// APIs that take an object, such as a view tag.
    /// </summary>
    public class CalendarDayViewHolder  : Java.Lang.Object
    {
        public TextView TxtDate { get; set; }
        public ImageView ImgIntakes { get; set; }
        public ImageView ImgAttacks { get; set; }

        public CalendarDayViewHolder(View itemView) 
        {
            TxtDate = itemView.FindViewById<TextView>(Resource.Id.calendar_txt_dia);
            ImgIntakes = itemView.FindViewById<ImageView>(Resource.Id.imgview_intakes);
            ImgAttacks = itemView.FindViewById<ImageView>(Resource.Id.imgview_attacks);
        }
    }
}
