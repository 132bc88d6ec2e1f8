/*
 * Shows one category of media: a title, an optional divider and a nested horizontal or vertical
 * RecyclerView listing the category's sub-items. The inner adapter is built once, empty, in the
 * constructor. Each OnBind swaps in the sub-items of the bound MediaItem, so a recycled holder
 * reuses its adapter.
 */
using Android.App;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.ViewModels.MedicationDetail;

namespace SelmeTia.Droid.Components.Medicine.Detail.ViewHolders
{
    public class MediaItemCategoryViewHolder : RecyclerView.ViewHolder
    {
        private Android.Content.Context _context;
        private MedicationMediaSimpleRecyclerAdapter _adapter;
        private TextView _title;
        private View _divider;

        public MediaItemCategoryViewHolder(Activity context, View view) : base(view)
        {
            _context = context;

            _title = view.FindViewById<TextView>(Resource.Id.title);
            _divider = view.FindViewById(Resource.Id.divider);

            var recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);

            // Turning off nested scrolling lets the inner list scroll along with the outer list
            // instead of handling the gesture itself.
            ViewCompat.SetNestedScrollingEnabled(recyclerView, false);

            _adapter = new MedicationMediaSimpleRecyclerAdapter(context, new MediaItem[] {});
            recyclerView.SetAdapter(_adapter);
        }

        public virtual void OnBind(MediaItem item, bool showDivider = true)
        {
            _title.Text = item.Title;
            _adapter.SetNewModel(item.SubItems);
            // Invisible hides the divider but keeps its space, so rows with and without a divider
            // have the same height.
            _divider.Visibility = showDivider ? ViewStates.Visible : ViewStates.Invisible;
        }
    }
}
