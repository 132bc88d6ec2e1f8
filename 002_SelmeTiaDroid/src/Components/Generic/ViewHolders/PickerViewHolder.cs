using Android.Content;
using Android.Views;
using Android.Widget;
using SelmeTia.ViewModels.ViewModelItems;

namespace SelmeTia.Droid.Components.Generic.ViewHolders
{
    public class PickerViewHolder : Adapters.AbstractViewHolder
    {
        private Android.Support.V7.Widget.LinearLayoutCompat llPickerBar;

        public static Adapters.AbstractViewHolder CreateViewHolder(Context context, ViewGroup parent)
        {
            View itemView = LayoutInflater.From(context).Inflate(Resource.Layout.pickerbar, parent, false);
            return new PickerViewHolder(itemView);
        }

        private PickerViewHolder(View itemView) : base(itemView)
        {
            llPickerBar = itemView.FindViewById<Android.Support.V7.Widget.LinearLayoutCompat>(Resource.Id.llPickerItems);
        }
    }
}
