using Android.Content;
using Android.Util;
using Android.Widget;

namespace Views
{
    /// <summary>
    /// A field that shows a value as a block of text (the date and the time of a one-time intake); tapping it opens the
    /// picker that sets the value, so it is not typed in.
    /// </summary>
    public class InputFieldTextBlock : LinearLayout
    {
        readonly TextView bodyView;

        public InputFieldTextBlock(Context context) : this(context, null)
        {
        }

        public InputFieldTextBlock(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // Made clickable so a tap anywhere on the block raises this layout's Click, not only a
            // tap on the inner text.
            Clickable = true;
            bodyView = new TextView(context);
            AddView(bodyView);
        }

        public string Body
        {
            // The shown text is whatever was last set; nothing here checks that it is a valid date
            // or time.
            get { return bodyView.Text; }
            set { bodyView.Text = value; }
        }
    }
}
