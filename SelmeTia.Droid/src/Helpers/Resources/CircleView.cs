/*
 * Draws one circle, filled because Paint's default style is fill, from a centre, a radius and a
 * colour. Each property setter stores its value and calls Invalidate. An animator that sets
 * CenterX, CenterY or Radius on every frame therefore gets a redraw, and OnDraw picks up the new
 * values.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace SelmeTia.Droid.Helpers.Resources
{
    /// <summary>
    /// A filled circle (the reveal of the alarm screen): its centre and radius are animated.
    /// </summary>
    public class CircleView : View
    {
        private readonly Paint _paint = new Paint(PaintFlags.AntiAlias);
        private float _centerX;
        private float _centerY;
        /// <summary>
        /// All three floats start at 0, so until they are set the circle has no size and sits at
        /// the view's top-left corner.
        /// </summary>
        private float _radius;

        public CircleView(Context context) : base(context)
        {
        }

        public CircleView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// Xamarin uses this constructor to wrap an existing Java instance of the view when it
        /// needs a managed peer for it.
        /// </summary>
        protected CircleView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Color FillColor
        {
            get => _paint.Color;
            set
            {
                _paint.Color = value;
                Invalidate();
            }
        }

        public float CenterX
        {
            get => _centerX;
            set
            {
                _centerX = value;
                Invalidate();
            }
        }

        public float CenterY
        {
            get => _centerY;
            set
            {
                _centerY = value;
                Invalidate();
            }
        }

        public float Radius
        {
            get => _radius;
            set
            {
                _radius = value;
                Invalidate();
            }
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            // The coordinates are in the view's own pixel space, measured from its top-left
            // corner.
            canvas.DrawCircle(_centerX, _centerY, _radius, _paint);
        }
    }
}
