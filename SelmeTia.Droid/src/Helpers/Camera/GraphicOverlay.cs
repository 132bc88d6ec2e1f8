/*
 * Keeps a list of graphics drawn over a view and redraws when the list changes. Add, Remove and
 * Clear change the list under one lock and then ask for a redraw with PostInvalidate, which works
 * from any thread. Drawing works on a copy taken under the same lock, so graphics can be added or
 * removed while a draw runs. Each Graphic holds its overlay and asks it for a redraw after its own
 * state changes.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace SelmeTia.Droid.Helpers.Camera
{
    /// <summary>
    /// A view drawn over the camera preview: it draws the graphics (one per detected barcode) added to it.
    /// </summary>
    public class GraphicOverlay : View
    {
        private readonly object _lock = new object();
        private readonly List<Graphic> _graphics = new List<Graphic>();

        public GraphicOverlay(Context context) : base(context)
        {
        }

        public GraphicOverlay(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected GraphicOverlay(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// The graphics on the overlay now.
        /// </summary>
        public IList<Graphic> Graphics
        {
            get
            {
                lock (_lock)
                {
                    // A copy, so callers and OnDraw iterate without holding the lock and are
                    // unaffected by later changes.
                    return _graphics.ToArray();
                }
            }
        }

        public void Clear()
        {
            lock (_lock)
            {
                _graphics.Clear();
            }

            PostInvalidate();
        }

        public void Add(Graphic graphic)
        {
            lock (_lock)
            {
                // Adding the same graphic twice keeps one entry, so it is not drawn twice.
                if (!_graphics.Contains(graphic))
                {
                    _graphics.Add(graphic);
                }
            }

            PostInvalidate();
        }

        public void Remove(Graphic graphic)
        {
            lock (_lock)
            {
                _graphics.Remove(graphic);
            }

            PostInvalidate();
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            // Graphics are drawn in the order they were added, so later ones are painted over
            // earlier ones.
            foreach (var graphic in Graphics)
            {
                graphic.Draw(canvas);
            }
        }

        /// <summary>
        /// Something drawn on the overlay.
        /// </summary>
        public abstract class Graphic
        {
            protected Graphic(GraphicOverlay overlay)
            {
                Overlay = overlay;
            }

            public GraphicOverlay Overlay { get; }

            public abstract void Draw(Canvas canvas);

            /// <summary>
            /// Draws the overlay again with this graphic's new state.
            /// </summary>
            public void PostInvalidate()
            {
                // Redraws the whole overlay, not just this graphic.
                Overlay.PostInvalidate();
            }
        }
    }
}
