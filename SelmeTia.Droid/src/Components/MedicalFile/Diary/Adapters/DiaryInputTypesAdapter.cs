/*
 * Lists five diary input types as menu rows in a RecyclerView. The static sequence fixes both the
 * row count and each position's view type. OnCreateViewHolder inflates the same menu layout for
 * every type, and OnBindViewHolder chooses each row's label by position. Each row is bound with a
 * colour resource as its image, a string resource as its label and a callback, which
 * MenuItemViewHolder invokes with the view's Context on click.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using SelmeTia.Models.MedicineDB;
using System;
using System.Collections.Generic;
using System.Linq;
using static Android.Support.V7.Widget.RecyclerView;

namespace SelmeTia.Droid.Components.MedicalFile.Diary.Adapters
{
    public class DiaryInputTypesAdapter : RecyclerView.Adapter
    {
        public enum Types
        {
            Mood,
            Event,
            Appointment,
            Note,
            Medication
        }
        List<Media> mediaItems;
        Types[] viewSequence;

        /// <summary>
        /// Shared by every adapter instance; viewSequence points at this same array, so changing an
        /// element changes every instance.
        /// </summary>
        private static Types[] sequence =
        {
            Types.Mood,
            Types.Event,
            Types.Appointment,
            Types.Note,
            Types.Medication
        };

        Android.App.Activity activity;

        public DiaryInputTypesAdapter(Android.App.Activity curAct)
        {
            viewSequence = sequence;
            activity = curAct;

        }

        public override int ItemCount
        {
            // Count() is the LINQ extension over the array, which gives 5 here.
            get { return viewSequence.Count(); }
        }

        public override int GetItemViewType(int position)
        {
            // The enum value is returned as the view type, from 0 for Mood to 4 for Medication;
            // every type uses the one layout.
            return (int)viewSequence[position];
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View menuEntryView = LayoutInflater.From(parent.Context)
                .Inflate(Resource.Layout.rcrv_menu_main_item, parent, false);

            var vh = new MenuItemViewHolder(menuEntryView);

            return vh;
        }

        
        /// <summary>
        /// Resolves a string resource id through the hosting activity's Resources.
        /// </summary>
        public string GetStringFromResources(int StringID)
        {
            return activity.Resources.GetString(StringID);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            MenuItemViewHolder h = holder as MenuItemViewHolder;

            // Labels are picked by position, not from viewSequence, so reordering the sequence
            // does not change the labels shown.
            switch (position)
            {
                case 0:
                    h.OnBind(Resource.Color.white, Resource.String.diary_input_stemming, (context) =>
                    {
                    });
                    break;
                case 1:
                    h.OnBind(Resource.Color.white, Resource.String.diary_input_gebeurtenis, (context) =>
                    {

                    });
                    break;
                case 2:
                    h.OnBind(Resource.Color.white, Resource.String.diary_input_notitie, (context) =>
                    {

                    });
                    break;
                case 3:
                    h.OnBind(Resource.Color.white, Resource.String.diary_input_afspraak, (context) =>
                    {

                    });
                    break;
                case 4:
                    h.OnBind(Resource.Color.white, Resource.String.diary_input_medicatie, (context) =>
                    {
                    });
                    break;
            }
        }

        static void startNextFragment(Activity activity, Type fragment, String fragmentTitle)
        {
        }

        /// <summary>
        /// Convenience overload that passes an empty title.
        /// </summary>
        static void startNextFragment(Activity activity, Type fragment)
        {
            startNextFragment(activity, fragment, "");
        }
        public class MenuItemViewHolder : RecyclerView.ViewHolder
        {
            public ImageView imgIcon;
            public TextView txtLabel;
            public View view;

            public MenuItemViewHolder(View display) : base(display)
            {
                this.view = display;
                // These ids come from the layout's menu entry and are the same for every row,
                // since each row inflates the same layout.
                imgIcon = view.FindViewById<ImageView>(Resource.Id.img_menu_diary_input_stemming);
                txtLabel = view.FindViewById<TextView>(Resource.Id.txt_menu_diary_input_stemming);
                view = display;
            }

            public void OnBind(int imageRes, int stringRes, System.Action<Context> listener)
            {
                imgIcon.SetImageResource(imageRes);
                txtLabel.SetText(stringRes);
                // The click hands the listener the row view's own Context.
                view.Click += (sender, e) => { listener(view.Context); };
            }
        }


    }
}
