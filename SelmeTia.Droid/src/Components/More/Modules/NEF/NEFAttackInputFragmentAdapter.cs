/*
 * Shows a list of NEF attack entries in a RecyclerView, one diary_input_nef_attacks row per
 * attack, filled in by the inner view holder. The adapter keeps a reference to the caller's list,
 * and SetAttacks swaps it for another and redraws every row. Each row's tap and long press reach
 * the adapter with the row's current position. The adapter looks up the attack at that position
 * and passes it to OnItemClick or OnItemLongClick. Nothing is called when the matching delegate is
 * unset.
 */
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.Models.UserDB;
using System;
using System.Collections.Generic;

namespace SelmeTia.Droid.Components.More.Modules.NEF
{
    public class NEFAttackInputFragmentAdapter : RecyclerView.Adapter
    {
        #region Events

        public delegate void OnAttackClick(TimeLineEntryNEF_Attack attack);
        /// <summary>
        /// Optional tap handler; when null, taps on rows are ignored.
        /// </summary>
        public OnAttackClick OnItemClick;

        public delegate void OnAttackLongClick(TimeLineEntryNEF_Attack attack);
        /// <summary>
        /// Optional long-press handler; when null, long presses are ignored.
        /// </summary>
        public OnAttackLongClick OnItemLongClick;

        #endregion

        #region Fields

        /// <summary>
        /// Stored as the reference passed in, so the adapter reads the same list object the caller
        /// holds; ItemCount, binding and both click handlers index into it.
        /// </summary>
        private List<TimeLineEntryNEF_Attack> _NEF_Attacks;

        #endregion

        #region Constructor

        public NEFAttackInputFragmentAdapter(List<TimeLineEntryNEF_Attack> attacks)
        {
            _NEF_Attacks = attacks;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Replaces the list reference and calls NotifyDataSetChanged so every visible row is
        /// rebound from the new list.
        /// </summary>
        public void SetAttacks(List<TimeLineEntryNEF_Attack> attacks)
        {
            _NEF_Attacks = attacks;
            NotifyDataSetChanged();
        }

        #endregion

        #region RecyclerView.Adapter

        public override int ItemCount
        {
            get { return _NEF_Attacks.Count; }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new NefAttackViewHolder(
                LayoutInflater.From(parent.Context).Inflate(
                    Resource.Layout.diary_input_nef_attacks, parent, false),
                OnClick,
                OnLongClick);
        }

        /// <summary>
        /// Receives the AdapterPosition captured at tap time and resolves it against the current
        /// list before calling the delegate.
        /// </summary>
        private void OnClick(object sender, int position)
        {
            if (OnItemClick != null)
            {
                OnItemClick(_NEF_Attacks[position]);
            }
        }

        private void OnLongClick(object sender, int position)
        {
            if (OnItemLongClick != null)
            {
                OnItemLongClick(_NEF_Attacks[position]);
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Only NefAttackViewHolder rows are filled; a holder of any other type is left
            // untouched.
            if (holder is NefAttackViewHolder)
            {
                var viewHolder = holder as NefAttackViewHolder;
                viewHolder.OnBind(_NEF_Attacks[position]);
            }
        }

        #endregion

        #region Inner Classes

        class NefAttackViewHolder : RecyclerView.ViewHolder
        {
            #region Components

            private TextView txtHour;
            private TextView txtMinute;
            private TextView txtType;
            private TextView txtDurationMinutes;
            private TextView txtDurationSeconds;
            private TextView txtIntensity;
            private TextView txtRecovery;
            private TextView txtAborted;
            private TextView txtFeltIt;
            private TextView txtNoteWithDescription;

            #endregion

            #region Constructor

            /// <summary>
            /// Looks up all text views once per holder, so OnBind only assigns text. The click
            /// lambdas read AdapterPosition when the event fires, not when the holder is built, so
            /// a recycled holder reports the row it currently shows.
            /// </summary>
            public NefAttackViewHolder(View itemView, EventHandler<int> OnClick, EventHandler<int> OnLongClick) : base(itemView)
            {
                txtHour = itemView.FindViewById<TextView>(Resource.Id.txtNefHoursVal);
                txtMinute = itemView.FindViewById<TextView>(Resource.Id.txtNefMinutesVal);
                txtType = itemView.FindViewById<TextView>(Resource.Id.txtNefType);
                txtDurationMinutes = itemView.FindViewById<TextView>(Resource.Id.txtNefDurationMinutes);
                txtDurationSeconds = itemView.FindViewById<TextView>(Resource.Id.txtNefDurationSeconds);
                txtIntensity = itemView.FindViewById<TextView>(Resource.Id.txtNefIntensity);
                txtRecovery = itemView.FindViewById<TextView>(Resource.Id.txtNefRecoveryTime);
                txtAborted = itemView.FindViewById<TextView>(Resource.Id.txtNefIntakeMiss);
                txtFeltIt = itemView.FindViewById<TextView>(Resource.Id.txtNefEffectFelt);
                txtNoteWithDescription = itemView.FindViewById<TextView>(Resource.Id.txtNefNoteWithDescription);

                itemView.Click += (sender, args) => OnClick(sender, AdapterPosition);
                itemView.LongClick += (sender, args) => OnLongClick(sender, AdapterPosition);
            }

            #endregion

            public void OnBind(TimeLineEntryNEF_Attack attack)
            {
                // "D2" pads to at least two digits, so 7 hours shows as "07".
                txtHour.Text = attack.Hours.ToString("D2");

                txtMinute.Text = attack.Minutes.ToString("D2");

                // A type name equal to the shared not-filled-in text is replaced by the localized
                // Android string; any other name is shown as stored.
                txtType.Text = attack.TypeName.Equals(AppResources.TimeLineEntryNEF_AttackNotFilledIn)
                 ? txtType.Context.GetString(Resource.String.all_notFilledIn) : attack.TypeName;

                txtDurationMinutes.Text = attack.DurationMinutes.ToString();

                txtDurationSeconds.Text = attack.DurationSeconds.ToString();

                // An intensity of 0 shows the all_overload string instead of the digit; every
                // other value is shown as its number.
                if (attack.NEF_Attack_Intensity == 0)
                {
                    txtIntensity.Text = txtIntensity.Context.GetString(Resource.String.all_overload);
                }
                else txtIntensity.Text = attack.NEF_Attack_Intensity.ToString();

                txtRecovery.Text = attack.NEF_Attack_RecoveryPeriod;
                // Booleans are shown as the localized yes or no strings rather than True/False.
                txtAborted.Text = attack.NEF_Attack_Aborted ? txtAborted.Context.GetString(Resource.String.combinedDiary_yes) : txtAborted.Context.GetString(Resource.String.combinedDiary_no);
                txtFeltIt.Text = attack.NEF_Attack_FeltIt ? txtAborted.Context.GetString(Resource.String.combinedDiary_yes) : txtAborted.Context.GetString(Resource.String.combinedDiary_no);

                // A null or empty note falls back to the nef_no_description text, so the label
                // below is never followed by an empty value.
                string note = !String.IsNullOrEmpty(attack.NEF_Attack_Note) ? attack.NEF_Attack_Note : txtNoteWithDescription.Context.GetString(Resource.String.nef_no_description);
                // The final text is the nef_justifyPerHour label, a colon and a space, then the
                // note or its fallback.
                txtNoteWithDescription.Text = txtNoteWithDescription.Context.GetString(Resource.String.nef_justifyPerHour) + ": " + note;
            }
        } 

        #endregion
    }
}
