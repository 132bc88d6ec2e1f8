using Android.Gms.Vision.Barcodes;
using Android.Graphics;
using SelmeTia.Controllers;

namespace SelmeTia.Droid.Helpers.Camera
{
    /// <summary>
    /// The graphic of one barcode the scanner follows: its value and, once looked up, the medicine it belongs to.
    /// </summary>
    public class BarcodeGraphic : GraphicOverlay.Graphic
    {
        private readonly Bitmap _icon;
        private readonly Paint _textPaint;

        public BarcodeGraphic(GraphicOverlay overlay, Bitmap icon) : base(overlay)
        {
            _icon = icon;
            _textPaint = new Paint
            {
                Color = Color.White,
                TextSize = 36.0f
            };
        }

        /// <summary>
        /// The tracker's id of the barcode.
        /// </summary>
        public int Id { get; set; }

        public Barcode Barcode { get; private set; }

        /// <summary>
        /// The result of looking the barcode up; null while it is being looked up.
        /// </summary>
        public MedicineScanResult? Result { get; private set; }

        /// <summary>
        /// A null result means the lookup is still running. PostInvalidate asks the overlay to
        /// redraw from any thread.
        /// </summary>
        public void UpdateMedicine(Barcode barcode, MedicineScanResult? result)
        {
            Barcode = barcode;
            Result = result;
            PostInvalidate();
        }

        public override void Draw(Canvas canvas)
        {
            // Copied to a local so the null check and the drawing see the same barcode, even if
            // UpdateMedicine runs in between.
            var barcode = Barcode;
            if (barcode == null)
            {
                return;
            }

            if (_icon != null)
            {
                // The icon is drawn at the top left. The text baseline sits at TextSize (36), so
                // the text is fully inside the view.
                canvas.DrawBitmap(_icon, 0, 0, null);
            }

            // Falls back to the raw barcode value while there is no result or the result has no
            // title.
            var text = Result?.ArticleTitle ?? barcode.DisplayValue;
            canvas.DrawText(text, 0, _textPaint.TextSize, _textPaint);
        }
    }
}
