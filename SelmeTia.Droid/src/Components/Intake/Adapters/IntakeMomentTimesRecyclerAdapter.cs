/*
 * Lists intake moments in a RecyclerView and pairs each moment with the time at the same index of
 * a parallel list. SetNewModel replaces both lists and redraws; until it is called, the count is
 * zero. Tapping a row opens an AddNewMomentDialogFragment for that moment through the host
 * fragment's FragmentManager. The host is set as the dialog's target with request code 1337. The
 * nested holder looks the icon up by drawable name at bind time and hides it when no resource
 * matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Medicine.Fragments;
using SelmeTia.Droid.Helpers;
using SelmeTia.Models.Intakes;
using SelmeTia.Models.UserDB;
using SelmeTia.ViewModels;

namespace SelmeTia.Droid.Components.Intake.Adapters
{
    public class IntakeMomentTimesRecyclerAdapter : RecyclerView.Adapter
    {
        private Fragment _fragment;
        private List<SelectMomentIntakeModel> _moments;
        private List<PickerCellTimeModel> _times;

        public IntakeMomentTimesRecyclerAdapter(Fragment fragment)
        {
            _fragment = fragment;
        }

        public void SetNewModel(List<SelectMomentIntakeModel> moments, List<PickerCellTimeModel> times)
        {
            _moments = moments;
            // The times list must have at least as many entries as moments, because binding reads
            // both at the same position.
            _times = times;
            this.NotifyDataSetChanged();
        }

        public override int ItemCount => _moments?.Count ?? 0;

        /// <summary>
        /// Only the last row gets no divider. Example: with 3 items, positions 0 and 1 show one and
        /// position 2 does not.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            (holder as IntakeMomentItemViewHolder).OnBind(_moments.ElementAt(position), _times.ElementAt(position), position < ItemCount - 1);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView;
            if (viewType == 0)
            {
                //Plain Intake moment
                itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.CellIntakeMomentTime, parent, false);
            }
            else
            {
                itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.CellIntakeMomentTime, parent, false);
            }
            // onClick becomes the holder's click handler, so the holder reports its
            // AdapterPosition back to this adapter.
            return new IntakeMomentItemViewHolder(parent.Context, itemView, onClick);
        }

        private void onClick(object sender, int position)
        {
            // AdapterPosition is -1 when the holder has no current position. Those clicks are
            // ignored, as are clicks before SetNewModel.
            if (position < 0 || _times == null || _moments == null)
            {
                return;
            }

            var dialog = AddNewMomentDialogFragment.NewInstance(_moments[position].MomentId);
            dialog.Show(_fragment.FragmentManager, "addMomentDialog");
            // The request code 1337 is what the host fragment receives with the dialog's result.
            dialog.SetTargetFragment(_fragment, 1337);
        }

        public class IntakeMomentItemViewHolder : RecyclerView.ViewHolder
        {
            private TextView _title;
            private TextView _txtTime;
            private ImageView _imageIcon;
            private Context _context;
            private LinearLayout _llParent;
            private View _divider;

            public IntakeMomentItemViewHolder(Context context, View view, EventHandler<int> onClick) : base(view)
            {
                _context = context;
                _title = view.FindViewById<TextView>(Resource.Id.title);
                _txtTime = view.FindViewById<TextView>(Resource.Id.time);
                // Made visible once at creation; the Intake overload of OnBind leaves this view's
                // text unchanged.
                _txtTime.Visibility = ViewStates.Visible;
                _imageIcon = view.FindViewById<ImageView>(Resource.Id.imgMedicineIcon);
                _divider = view.FindViewById(Resource.Id.divider);

                _llParent = view.FindViewById<LinearLayout>(Resource.Id.llparent);
                // AdapterPosition is read when the click happens, not when the holder is created,
                // so it follows items that have moved.
                view.Click += (sender, args) => { onClick(sender, AdapterPosition); };
            }

            public void OnBind(SelmeTia.Models.UserDB.Intake item, bool showDivider = true)
            {
                // The item must be an IntakeTable, or the explicit cast throws. The IconType's
                // enum name serves as the drawable name.
                IntakeTable intakeTable = (IntakeTable)item;
                OnBind(intakeTable.Name, intakeTable.IconType.ToString(), showDivider);
            }

            public void OnBind(SelectMomentIntakeModel moment, PickerCellTimeModel time, bool showDivider = true)
            {
                _txtTime.Text = time.TimeString;
                OnBind(moment.Name, moment.ImageName, showDivider);
            }

            private void OnBind(string title, string imageName, bool showDivider)
            {
                _title.Text = title;

                // Looks up a drawable by the lower-cased name, so "Pill" would look for drawable
                // "pill". GetIdentifier returns 0 when no drawable has that name.
                var resourceId = _context.Resources.GetIdentifier(imageName.ToLower(), "drawable", _context.PackageName);
                if (resourceId != 0)
                {
                    _imageIcon.SetImageResource(resourceId);
                    _imageIcon.Visibility = ViewStates.Visible;

                    BitmapHelpers.FilterColorImageView(_imageIcon, Resource.Color.black);
                }
                else
                {
                    // Invisible rather than Gone, so the icon's space stays in the layout.
                    _imageIcon.Visibility = ViewStates.Invisible;
                }

                _divider.Visibility = showDivider ? ViewStates.Visible : ViewStates.Gone;
            }
        }
    }
}
