using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace SelmeTia.Droid.Components.Pharmacy.Status
{
    /// <summary>
    /// A row of one text in an order's detail: a section header (medicines, comment, status) or the comment itself.
    /// The medicines header is left out for an order placed with a photo, whose photo stands above the list instead.
    /// </summary>
    public class TextViewHolder : RecyclerView.ViewHolder
    {
        readonly TextView txtText;

        public TextViewHolder(View view, TextView textView) : base(view)
        {
            txtText = textView;
        }

        public void OnBind(string text, bool photoOrder, bool productsHeader)
        {
            txtText.Text = text;
            // Gone rather than Invisible, so a hidden row takes no space in the list.
            bool hidden = string.IsNullOrEmpty(text) || (photoOrder && productsHeader);
            ItemView.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
        }
    }
}
