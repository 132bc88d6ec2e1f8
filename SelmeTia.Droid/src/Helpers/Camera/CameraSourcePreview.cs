/*
 * Holds one camera source for a view group and starts, stops or releases it on request, tracking
 * in IsRunning whether it runs. Start records the request and starts the camera at once through
 * StartIfReady, and the overlay passed in is cleared each time the camera starts. Stop keeps the
 * source so it can start again, whereas Release frees it and drops the reference.
 */
using System;
using Android.Content;
using Android.Gms.Vision;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace SelmeTia.Droid.Helpers.Camera
{
    /// <summary>
    /// Shows the preview of a camera source: starts the camera when the preview is shown and stops it again.
    /// </summary>
    public class CameraSourcePreview : ViewGroup
    {
        private CameraSource _cameraSource;
        private GraphicOverlay _overlay;
        private bool _startRequested;

        public CameraSourcePreview(Context context) : base(context)
        {
        }

        public CameraSourcePreview(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected CameraSourcePreview(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// True while the camera source of this preview is running.
        /// </summary>
        public bool IsRunning { get; private set; }

        public void Start(CameraSource cameraSource)
        {
            // A null source first stops the current one. Its reference is then replaced by null
            // and no start is requested.
            if (cameraSource == null)
            {
                Stop();
            }

            _cameraSource = cameraSource;

            if (_cameraSource != null)
            {
                _startRequested = true;
                StartIfReady();
            }
        }

        public void Start(CameraSource cameraSource, GraphicOverlay overlay)
        {
            // The overlay is stored before starting so that StartIfReady clears this new one.
            _overlay = overlay;
            Start(cameraSource);
        }

        public void Stop()
        {
            _startRequested = false;
            if (_cameraSource != null)
            {
                _cameraSource.Stop();
            }

            IsRunning = false;
        }

        public void Release()
        {
            if (_cameraSource != null)
            {
                _cameraSource.Release();
                _cameraSource = null;
            }

            IsRunning = false;
        }

        private void StartIfReady()
        {
            if (!_startRequested || _cameraSource == null)
            {
                return;
            }

            _cameraSource.Start();
            _overlay?.Clear();
            IsRunning = true;
            // The request is used up once the camera starts, so another StartIfReady call does
            // nothing until Start is called again.
            _startRequested = false;
        }
    }
}
