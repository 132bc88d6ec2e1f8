/*
 * Adapts an array of MediaItem to media_item_row rows, one MediaItemViewHolder each, and opens an
 * item when its row reports a tap with its position. Open picks the target from the content. An
 * http address ending in .pdf goes to WebActivity as a PDF, and a video whose content is not an
 * address is treated as a YouTube id. Any other http or https address goes to the browser, and
 * everything else is ignored. SetNewModel swaps the array and redraws all rows.
 */
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using SelmeTia.ViewModels.MedicationDetail;

namespace SelmeTia.Droid.Components.Medicine.Detail.ViewHolders
{
    /// <summary>
    /// The media of one category of a medicine (leaflet, videos, links), one row each; a tap opens it: a leaflet (PDF)
    /// in the app's WebActivity, a link or video in the browser.
    /// </summary>
    public class MedicationMediaSimpleRecyclerAdapter : RecyclerView.Adapter
    {
        private readonly Context _context;
        /// <summary>
        /// Never null: the constructor and SetNewModel replace null with an empty array, so
        /// ItemCount becomes 0 instead of failing.
        /// </summary>
        private MediaItem[] _items;

        public MedicationMediaSimpleRecyclerAdapter(Context context, MediaItem[] items)
        {
            _context = context;
            _items = items ?? new MediaItem[0];
        }

        public void SetNewModel(MediaItem[] items)
        {
            _items = items ?? new MediaItem[0];
            NotifyDataSetChanged();
        }

        public override int ItemCount => _items.Length;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.media_item_row, parent, false);
            return new MediaItemViewHolder(_context, view, (sender, position) => Open(position));
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            (holder as MediaItemViewHolder)?.OnBind(_items[position], position < _items.Length - 1);
        }

        private void Open(int position)
        {
            // Guards against a position outside the current array, for instance after SetNewModel
            // has shrunk it.
            if (position < 0 || position >= _items.Length)
            {
                return;
            }

            var item = _items[position];
            var content = item.Media?.Content;
            if (string.IsNullOrEmpty(content))
            {
                return;
            }

            // a leaflet (a PDF) opens in the app's own viewer
            if (content.StartsWith("http") && content.EndsWith(".pdf", System.StringComparison.OrdinalIgnoreCase))
            {
                var leafletIntent = new Intent(_context, typeof(Generic.Activities.WebActivity));
                leafletIntent.PutExtra(Generic.Activities.WebActivity.FRAGMENT_TYPE, (int)Generic.Activities.WebActivity.Type.PDF);
                leafletIntent.PutExtra(Generic.Activities.WebActivity.MEDIA_CONTENT, content);
                leafletIntent.PutExtra(Generic.Activities.WebActivity.MEDIA_LABEL, item.Title);
                _context.StartActivity(leafletIntent);
                return;
            }

            string url;
            if (item.Type == MediaItemType.Video && !content.StartsWith("http"))
            {
                url = "https://www.youtube.com/watch?v=" + content;
            }
            else if (content.StartsWith("http://") || content.StartsWith("https://"))
            {
                url = content;
            }
            else
            {
                // A non-video item whose content lacks an http or https scheme opens nothing.
                return;
            }

            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
            // _context need not be an Activity, and starting an activity from a non-activity
            // context requires NewTask.
            intent.AddFlags(ActivityFlags.NewTask);
            _context.StartActivity(intent);
        }
    }
}
