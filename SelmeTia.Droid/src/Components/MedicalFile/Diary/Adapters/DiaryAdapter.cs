/*
 * Renders the diary timeline in a RecyclerView whose dataset mixes TimeLineEntry objects with
 * other objects used as month separators. Entries get a DiaryViewHolder that shows the title,
 * date, type label and a type-specific body, and draws a coloured day badge on a vertical line.
 * Tapping an entry opens DiaryInputActivity for the entry currently bound to that holder. Every
 * other object gets a MonthViewHolder that shows its ToString(). renewDatabase swaps the list and
 * redraws, and each holder takes the adapter's current list on every bind.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using SelmeTia.Models.UserDB;
using SelmeTia.Droid.Components.MedicalFile.Diary.Activities;
using SelmeTia.Droid.Components.MedicalFile.Diary.Fragments;
using static Android.Support.V7.Widget.RecyclerView;

namespace SelmeTia.Droid.Components.MedicalFile.Diary.Adapters
{
    public class DiaryAdapter : RecyclerView.Adapter
    {
        IList<object> mDataset;
        Fragment fragment;
        private int size;

        public DiaryAdapter(Fragment fr, IList<object> myDataset)
        {
            fragment = fr;
            mDataset = myDataset;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent,
                                                       int viewType)
        {
            RecyclerView.ViewHolder vh;
            // The viewType comes from GetItemViewType below: 0 for entries, 1 for month rows.
            if (viewType == 0)
            {
                View v = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.rcrv_diary_item, parent, false);
                vh = new DiaryViewHolder(fragment, v, mDataset);
            }
            else
            {
                View v = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.rcrv_monthview_item, parent, false);
                vh = new MonthViewHolder(fragment.Activity, v, mDataset);
            }
            
            return vh;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is DiaryViewHolder)
            {
                var diaryHolder = holder as DiaryViewHolder;
                diaryHolder.OnBind(position, mDataset);
            }
            else
            {
                var monthHolder = holder as MonthViewHolder;
                monthHolder.OnBind(position, mDataset);
            }
        }

        /// <summary>
        /// Type 0 means a TimeLineEntry; any other object is shown as a month row.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            if (mDataset[position] is TimeLineEntry)
                return 0;
            else
                return 1;
        }

        public override int ItemCount
        {
            get { return mDataset.Count; }
        }
        public void renewDatabase(IList<object> data)
        {
            this.mDataset = data;
            NotifyDataSetChanged();
        }
    }

    public class DiaryViewHolder : RecyclerView.ViewHolder
    {
        public TextView diaryText;
        public TextView diaryTitle;
        public TextView diaryDate;
        public TextView diaryType;
        public ViewGroup line;

        Fragment fragment;
        IList<object> database;
        TimeLineEntry entry;

        public DiaryViewHolder(Fragment fr, View view, IList<object> data) : base(view)
        {
            diaryText = view.FindViewById<TextView>(Resource.Id.diary_text);
            diaryTitle = view.FindViewById<TextView>(Resource.Id.diary_title);
            diaryDate = view.FindViewById<TextView>(Resource.Id.diary_datetime);
            diaryType = view.FindViewById<TextView>(Resource.Id.diary_type);

            var eventLayout = view.FindViewById<LinearLayout>(Resource.Id.diary_wrapper);
            // The handler reads the entry field, which OnBind overwrites. A tap therefore opens
            // the entry currently bound to this recycled holder, not the one present when the
            // holder was built.
            eventLayout.Click += (sender, e) =>
            {
                var intent = new Intent(fr.Activity, typeof(DiaryInputActivity));
                intent.PutExtra("entry_id", entry.Id);
                intent.PutExtra("diary_entry_type", (int)entry.Type);
                // Epilepsy events are edited with the NEF input fragment and every other type with
                // the general one. The fragment is passed by its full type name, and the result
                // returns to the fragment under REQUEST_UPDATE_DIARY.
                if (entry.Type == TimeLineEntryType.Event_Epilepsie)
                    intent.PutExtra("diary_input_type", typeof(TimeLineEntryInputFragmentNEF).FullName);
                else
                    intent.PutExtra("diary_input_type", typeof(TimeLineEntryInputFragment).FullName);
                fr.StartActivityForResult(intent, DiaryFragment.REQUEST_UPDATE_DIARY);
            };

            line = view.FindViewById<ViewGroup>(Resource.Id.diary_vertical_scrollable_line);

            database = data;
            fragment = fr;
        }

        public void OnBind(int position, IList<object> newDataset)
        {
            database = newDataset;
            // The cast relies on GetItemViewType sending only TimeLineEntry positions to this
            // holder. LoadChildren runs before NEF_Attacks and Medication are read below.
            entry = (TimeLineEntry)database[position];
            entry.LoadChildren();

            diaryTitle.Text = entry.Title;
            // Shows two-digit day, two-digit month and four-digit year, day first.
            diaryDate.Text = entry.DateTime.ToString("dd-MM-yyyy");
            diaryType.Text = entry.TypeName;
            if (entry.Type == TimeLineEntryType.Event_Epilepsie)
            {
                string nefText = "";
                // Attacks are separated by a blank line, and each starts with its time in bold,
                // padded to two digits. Two attacks at 9:05 and 14:30 give "<b>09:05</b> - A<br
                // /><br /><b>14:30</b> - B" after the newline replacement, which is needed because
                // HTML rendering collapses plain newlines.
                foreach (var attack in entry.NEF_Attacks)
                {
                    if (nefText.Length > 0)
                        nefText += "\n\n";
                    // An attack whose type text equals the not-filled-in resource text is shown
                    // with the Android string resource for that case instead.
                    string type = attack.TypeName.Equals(AppResources.TimeLineEntryNEF_AttackNotFilledIn) ? diaryText.Context.GetString(Resource.String.diary_nef_input_not_filled_in) : attack.TypeName;
                    nefText += "<b>" + attack.Hours.ToString("D2") + ":" + attack.Minutes.ToString("D2") + "</b> - " + type;
                }
                diaryText.TextFormatted = Html.FromHtml(nefText.Replace("\n","<br />"));
            }
            else if (entry.Type == TimeLineEntryType.Medication)
            {
                string medicine = "";

                // The ?. makes a null Medication list behave like an empty one, so only the
                // description is shown. With products A and B the text is "Medicijnen: A, B", a
                // newline, "Beschrijving:", a newline, then the description. Comparing with the
                // bare prefix detects the first name, so no comma goes before it.
                if (entry.Medication?.Count > 0)
                {
                    medicine+= "Medicijnen: ";
                    foreach (UserProduct med in entry.Medication)
                    {
                        if (!medicine.Equals("Medicijnen: "))
                            medicine += ", ";
                        medicine += med.Name;
                    }
                    medicine += "\nBeschrijving:\n";
                }

                medicine+=entry.Description;
                diaryText.Text = medicine;
            }
            else
            {
                diaryText.Text = entry.Description;
            }


            // Mutate gives this holder its own drawable state, so setting the colour does not tint
            // every other view that uses the same drawable resource. TypeColor is used as hex
            // digits without the leading '#'.
            var backgroundShape = (GradientDrawable)fragment.Resources.GetDrawable(Resource.Drawable.diary_type);
            var background = backgroundShape.Mutate();
            ((GradientDrawable)background).SetColor((int)Color.ParseColor("#" + entry.TypeColor));

            // The Background setter maps to setBackground, which only exists from API 16
            // (JellyBean); older devices use the older setter.
            if (Build.VERSION.SdkInt < BuildVersionCodes.JellyBean)
                diaryType.SetBackgroundDrawable(background); 
            else
                diaryType.Background = background;

            // The holder is reused for other entries, so the previous balloon is removed before
            // the new one is added; otherwise badges would pile up in the line.
            this.line.RemoveAllViews();
            var textBalloon = new TextBalloon(fragment.Activity, entry);
         
            line.AddView(textBalloon);
        }

        /// <summary>
        /// A custom view that draws the timeline's vertical line and, near its top, a round badge
        /// in the entry's type colour holding the entry's day of month.
        /// </summary>
        public class TextBalloon : View
        {
            private string text;
            private TimeLineEntry entry;
            private Paint paint = new Paint();
            private Paint dottedLinePaint = new Paint();

            public TextBalloon(Android.Content.Context context, TimeLineEntry mEntry) : base(context)
            {
                // SetARGB below overrides the black set here, so the line is drawn dark grey, 5 px
                // wide, as a stroke.
                dottedLinePaint.Color = Color.Black;
                dottedLinePaint.StrokeWidth = 5;
                dottedLinePaint.SetARGB(255, 80, 80, 80);
                dottedLinePaint.SetStyle(Paint.Style.Stroke);

                this.entry = mEntry;
                text = entry.DateTime.Day.ToString();
            }

            protected override void OnDraw(Canvas canvas)
            {
                Path path = new Path();
                // The start point, control point and end point share one x, so the quadratic curve
                // is a straight vertical line. Subtracting half the stroke width shifts it 2.5 px
                // left of the centre.
                path.MoveTo(Width/2 - dottedLinePaint.StrokeWidth/2, 0);
                path.QuadTo(Width/2 - dottedLinePaint.StrokeWidth/2, Height / 2, Width / 2 - dottedLinePaint.StrokeWidth / 2, Height);
                canvas.DrawPath(path, dottedLinePaint);


                paint = new Paint();
                var backgroundpaint = new Paint();
                paint.Color = Color.White;
                TypedValue typedValue = new TypedValue();
                paint.TextSize = 30;
                paint.AntiAlias = true;
                paint.TextAlign = Paint.Align.Center;
                Rect bounds = new Rect();
                // The badge size comes from the bounds of "00" at text size 30, so one-digit and
                // two-digit days get the same circle.
                paint.GetTextBounds("00", 0, 2, bounds);

                backgroundpaint.Color = Color.ParseColor("#" + entry.TypeColor);
                backgroundpaint.AntiAlias = true;
                int cx = (Width / 2);
                float radius = bounds.Width();
                float padding = 5;
                float topPadding = 40;
                float cy = bounds.Height();
                // The circle is centred horizontally at topPadding plus half the text width, with
                // a radius of the text width plus 5. The text baseline sits half the text height
                // below that centre, so the digits look vertically centred.
                canvas.DrawCircle(cx, topPadding + (radius / 2), radius + padding, backgroundpaint);
                canvas.DrawText(text, cx, topPadding + (radius / 2) + (cy / 2), paint);
            }
        }
    }

    /// <summary>
    /// Shows a non-entry dataset object, such as a month heading, by its ToString().
    /// </summary>
    public class MonthViewHolder : RecyclerView.ViewHolder
    {
        public TextView monthView;
        public TextView monthText;

        IList<object> database;

        public MonthViewHolder(Android.App.Activity ac, View view, IList<object> data) : base(view)
        {
            monthText = view.FindViewById<TextView>(Resource.Id.month_text);
            database = data;
        }

        public void OnBind(int position, IList<object> newDataset)
        {
            database = newDataset;
            monthText.Text = database[position].ToString();
        }
    }
}
