/*
 * Draws a one-pixel light grey line after each visible item of a RecyclerView. GetItemOffsets
 * reserves room for the line below each item in vertical lists, or to its right in horizontal
 * ones. OnDraw then paints into that room, spanning the list between its paddings.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V7.Widget;
using Android.Views;

namespace SelmeTia.Droid.Helpers
{
    /// <summary>
    /// A thin line between the items of a list, below each item (vertical lists) or right of it (horizontal lists).
    /// </summary>
    public class DividerItemDecoration : RecyclerView.ItemDecoration
    {
        public const int Horizontal = LinearLayoutManager.Horizontal;
        public const int Vertical = LinearLayoutManager.Vertical;

        private const int DividerSize = 1;

        private readonly Paint _paint;

        public DividerItemDecoration(Context context, int orientation)
        {
            // Any value other than Horizontal is treated as Vertical.
            Orientation = orientation == Horizontal ? Horizontal : Vertical;
            _paint = new Paint
            {
                Color = Color.Rgb(224, 224, 224)
            };
        }

        public int Orientation { get; }

        public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
        {
            outRect.Left = 0;
            outRect.Top = 0;
            outRect.Right = Orientation == Vertical ? 0 : DividerSize;
            outRect.Bottom = Orientation == Vertical ? DividerSize : 0;
        }

        public override void OnDraw(Canvas c, RecyclerView parent, RecyclerView.State state)
        {
            // Only the children currently laid out are visited, so lines appear just for visible
            // items, the last one included.
            for (int i = 0; i < parent.ChildCount; i++)
            {
                var child = parent.GetChildAt(i);
                if (Orientation == Vertical)
                {
                    // The line fills the pixel row just below the child, which GetItemOffsets
                    // reserved.
                    c.DrawRect(parent.PaddingLeft, child.Bottom, parent.Width - parent.PaddingRight, child.Bottom + DividerSize, _paint);
                }
                else
                {
                    c.DrawRect(child.Right, parent.PaddingTop, child.Right + DividerSize, parent.Height - parent.PaddingBottom, _paint);
                }
            }
        }
    }
}
