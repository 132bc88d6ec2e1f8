/*
 * Runs a full-screen camera barcode scanner that looks scanned codes up as medicines and adds them
 * to the user's products. Once the scanner view is laid out, OnGlobalLayout builds a barcode
 * detector and camera source and starts the preview if camera permission is granted, asking for it
 * otherwise. Each newly tracked barcode is resolved on a background task through the shared
 * MedicineScannerController. The result is handed back on the UI thread to ShowNewMedicine, which
 * pauses the preview and shows an overlay for added, similar or repeatedly unknown codes. The
 * overlay buttons then add, replace or manually request the product and restart scanning; in
 * single-pick mode the activity returns the added product id and finishes.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Vision;
using Android.Gms.Vision.Barcodes;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using SelmeTia.Controllers;
using SelmeTia.Droid.Helpers;
using SelmeTia.Droid.Helpers.Camera;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Models;
using SelmeTia.Models.MedicineDB;
using SelmeTia.Models.UserDB;
using SelmeTia.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Barcode = Android.Gms.Vision.Barcodes.Barcode;

namespace SelmeTia.Droid.Components.Medicine
{
    /// <summary>
    /// Besides explicit intents, the activity opens from a scan link, whose optional select query
    /// parameter switches on single-pick mode.
    /// </summary>
    [Activity(Label = "BarcodeScannerActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    [IntentFilter(new[] { Intent.ActionView }, DataScheme = "selmetia", DataHost = "medication",
        DataPathPrefix = "/scan", Categories = new[] { Intent.CategoryBrowsable, Intent.CategoryDefault })]
    public class BarcodeScannerActivity : SelmeTiaSecureActivity, ViewTreeObserver.IOnGlobalLayoutListener
    {
        private const string TAG = "FaceTracker";
        // Request code passed to RequestPermissions and matched in OnRequestPermissionsResult to
        // tell camera requests apart from others.
        public const int ASK_PERMISSION_SCAN = 0;

        // Created in OnGlobalLayout, then released and nulled in OnDestroy or when starting the
        // preview fails; RestartScan does nothing once it is null.
        private CameraSource mCameraSource;
        private CameraSourcePreview mPreview;
        private GraphicOverlay mGraphicOverlay;

        // Shared with the tracker objects, which call Scan on it from a background task; it also
        // supplies the header text and the rescan counts for unknown codes.
        public MedicineScannerController ScannerController = new MedicineScannerController();


        private BarcodeDetector detector;
        private View view;
        private View overlay;
        private ViewTreeObserver vto;

        private ImageView imgOverlayIcon;
        private TextView txtOverlayTitle;
        private TextView txtOverlaySubtitle;
        private TextView txtOverlayExplenation;
        private LinearLayout llOverlayButtons;
        private Button btnLeft;
        private Button btnRight;
        private View btnBack;

        // True when the caller wants one product back: UserProductAdded then sets the result and
        // finishes after the first addition.
        private bool scanSingleMedicine;
        // When set, each added product opens prescription setup for it.
        private bool addToIntake;

        public const string SCAN_RESULT_BARCODE_TYPE = "SCAN_RESULT_BARCODE_TYPE";
        public const string SCAN_RESULT_BARCODE_VALUE = "SCAN_RESULT_BARCODE_VALUE";
        // Boolean extra read into scanSingleMedicine; a select query parameter on a launching link
        // overrides it.
        public const string SCAN_ONLY_ONCE = "SCAN_ONLY_ONCE";

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Window features must be requested before SetContentView, otherwise Android throws.
            RequestWindowFeature(WindowFeatures.NoTitle);

            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);

            SetContentView(Resource.Layout.activity_scanner);
            scanSingleMedicine = Intent.GetBooleanExtra(SCAN_ONLY_ONCE, false);
            // The extra is overridden only when the select parameter is actually present, so a
            // link without it keeps the extra's value, which is false when no extra was sent.
            if (Intent?.Data?.QueryParameterNames?.Contains("select") == true)
            {
                scanSingleMedicine = Intent.Data.GetBooleanQueryParameter("select", false);
            }
            addToIntake = Intent.GetBooleanExtra("AddToIntake", false);
            view = FindViewById(Resource.Id.scanner_view);

            mPreview = FindViewById<CameraSourcePreview>(Resource.Id.preview);
            mGraphicOverlay = FindViewById<GraphicOverlay>(Resource.Id.faceOverlay);

            overlay = FindViewById(Resource.Id.overlay);
            // The result overlay starts hidden. SetOverlay shows it and RestartScan hides it
            // again, and OnBackPressed uses its visibility to choose between resuming the scan and
            // leaving.
            overlay.Visibility = ViewStates.Gone;
            imgOverlayIcon = overlay.FindViewById<ImageView>(Resource.Id.imgIcon);
            txtOverlayTitle = overlay.FindViewById<TextView>(Resource.Id.txtTitle);
            txtOverlaySubtitle = overlay.FindViewById<TextView>(Resource.Id.txtSubTitle);
            txtOverlayExplenation = overlay.FindViewById<TextView>(Resource.Id.txtExplanation);
            llOverlayButtons = overlay.FindViewById<LinearLayout>(Resource.Id.llButtons);
            btnLeft = overlay.FindViewById<Button>(Resource.Id.btnLeft);
            btnLeft.Click += btnLeftClick;
            btnRight = overlay.FindViewById<Button>(Resource.Id.btnRight);
            btnRight.Click += btnRightClick;

            btnBack = FindViewById(Resource.Id.btnBack);
            // This calls the base back handling directly, so the on-screen button leaves the
            // activity even while the overlay is showing, unlike the hardware back key.
            btnBack.Click += (delegate { base.OnBackPressed(); });

            var txtScanBarcode = FindViewById<TextView>(Resource.Id.txtScanBarcode);
            var txtNrOfMedicinesScanned = FindViewById<TextView>(Resource.Id.txtNrOfMedicinesScanned);
            txtScanBarcode.Text = ScannerController.ScannerTitle;
            txtNrOfMedicinesScanned.Visibility = ViewStates.Gone;

            // Keeps the header in step with the controller; the second line is hidden whenever
            // ScannerSubTitle is null.
            ScannerController.TextChanged += () =>
            {
                txtScanBarcode.Text = ScannerController.ScannerTitle;
                if (ScannerController.ScannerSubTitle == null)
                {
                    txtNrOfMedicinesScanned.Visibility = ViewStates.Gone;
                }
                else
                {
                    txtNrOfMedicinesScanned.Visibility = ViewStates.Visible;
                    txtNrOfMedicinesScanned.Text = ScannerController.ScannerSubTitle;
                }
            };
        }

        // Runs once per registration because it unregisters itself first. OnResume registers it
        // again, so each return to the activity builds a new detector and camera source.
        public void OnGlobalLayout()
        {
            view.ViewTreeObserver.RemoveOnGlobalLayoutListener(this);

            // DataMatrix is included because the tracker scans DataMatrix codes as GS1 codes.
            detector = new BarcodeDetector.Builder(Application.Context).SetBarcodeFormats(BarcodeFormat.Code128 | BarcodeFormat.Code39 | BarcodeFormat.DataMatrix | BarcodeFormat.Ean13 | BarcodeFormat.Ean8 | BarcodeFormat.QrCode).Build();

            detector.SetProcessor(new MultiProcessor.Builder(new GraphicBarcodeTrackerFactory(mGraphicOverlay, this)).Build());

            // A detector that is not operational is only logged; the camera source is still built
            // and the setup carries on.
            if (!detector.IsOperational)
            {
                Log.Warn(TAG, "Barcode detector dependencies are not yet available.");
            }

            mCameraSource = new CameraSource.Builder(Application.Context, detector)
                  .SetRequestedPreviewSize(1000, 1000)
                  .SetFacing(CameraFacing.Back)
                  .SetRequestedFps(20.0f)
                  .SetAutoFocusEnabled(true)
                  .Build();

            // There are three paths. When permission is granted, the preview starts at once. When
            // Android suggests a rationale, an indefinite snackbar's OK action asks again.
            // Otherwise permission is requested directly, and the answer arrives in
            // OnRequestPermissionsResult.
            if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.Camera) == Permission.Granted)
            {
                StartCameraSource();
            }
            else if (ShouldShowRequestPermissionRationale(Manifest.Permission.Camera))
            {
                Snackbar.Make(FindViewById(Resource.Id.scanner_view), GetString(Resource.String.PermissionCamera), Snackbar.LengthIndefinite)
                    .SetAction(AppResources.DialogOk, v =>
                    {
                        RequestPermissions(new[] { Manifest.Permission.Camera }, ASK_PERMISSION_SCAN);
                    })
                    .Show();
            }
            else
            {
                RequestPermissions(new[] { Manifest.Permission.Camera }, ASK_PERMISSION_SCAN);
            }
        }

        // Set when a permission answer arrives, since the permission dialog pauses and resumes the
        // activity. OnResume then skips re-registering the layout listener, so the camera source
        // built before the request is started by the handler instead of being rebuilt.
        private bool _comesFromPermissionResult = false;

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions,
            [GeneratedEnum] Permission[] grantResults)
        {
            if (requestCode == ASK_PERMISSION_SCAN)
            {
                _comesFromPermissionResult = true;
                // An empty result array is treated like a denial: the snackbar appears again so
                // the user can retry.
                if (grantResults.Length == 0 || grantResults[0] != Permission.Granted)
                {
                    Snackbar.Make(FindViewById(Resource.Id.scanner_view), GetString(Resource.String.PermissionCamera), Snackbar.LengthIndefinite)
                        .SetAction(AppResources.DialogOk, v =>
                        {
                            RequestPermissions(new[] { Manifest.Permission.Camera }, ASK_PERMISSION_SCAN);
                        })
                        .Show();
                }
                else
                {
                    StartCameraSource();
                }
            }
            else
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }



        }

        protected override void OnResume()
        {
            base.OnResume();

            // Skipped once right after a permission answer, and the flag is then cleared so later
            // resumes register the listener again.
            if (!_comesFromPermissionResult)
            {
                vto = view.ViewTreeObserver;
                vto.AddOnGlobalLayoutListener(this);
            }
            _comesFromPermissionResult = false;
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Stopping the preview releases the camera view while paused; the next resume builds
            // and starts a new camera source through the layout listener.
            mPreview.Stop();
        }

        protected override void OnDestroy()
        {
            if (mCameraSource != null)
            {
                mCameraSource.Release();
            }

            // The controller is stopped even when no camera source was ever built.
            ScannerController.StopScanning();
            mCameraSource = null;

            base.OnDestroy();
        }

        public override void OnBackPressed()
        {
            // While the overlay is showing, back dismisses it and resumes scanning instead of
            // closing the activity.
            if (overlay.Visibility == ViewStates.Visible)
            {
                RestartScan();
            }
            else
            {
                base.OnBackPressed();
            }
        }

        // If starting fails, the camera source is released and nulled, so every later RestartScan
        // returns without doing anything.
        private void StartCameraSource()
        {
            try
            {
                mPreview.Start(mCameraSource, mGraphicOverlay);
            }
            catch (System.Exception ex)
            {
                Android.Util.Log.Error(TAG, "Unable to start camera source.", ex);
                mCameraSource.Release();
                mCameraSource = null;
            }
        }


        // The result behind the overlay that is waiting for a button press. It is set by the
        // replace and unknown overlays, cleared after the left button, and read inside the right
        // button's callbacks.
        private MedicineScanResult? _lastResult;

        public void ShowNewMedicine(MedicineScanResult result)
        {
            // Barcode and SimilarBarcode pause the preview at once. An Unknown code pauses only
            // once the controller's rescan count for it exceeds 2, so a count of 3 shows the
            // overlay while 1 or 2 lets scanning continue. AlreadyScanned is ignored and the
            // camera keeps running.
            switch (result.Type)
            {
                case MedicineScanResultType.Barcode:
                    PauseScan();

                    ShowNewMedicineAdded(result);
                    break;
                case MedicineScanResultType.SimilarBarcode:
                    PauseScan();

                    ShowReplaceDialog(result);
                    break;
                case MedicineScanResultType.Unknown:
                    Log.Error(TAG, "Unknown barcode: " + result.Barcode);
                    if (ScannerController.Rescans.ContainsKey(result.Barcode.barcode) && ScannerController.Rescans[result.Barcode.barcode]>2)
                    {
                        PauseScan();
                        ShowUnknownMedicine(result);
                    }
                    break;
                case MedicineScanResultType.AlreadyScanned:
                    break;
                default:
                    break;
            }
        }

        // Stops only the preview; the camera source is kept so that RestartScan can start it
        // again.
        public void PauseScan()
        {
            mPreview.Stop();
        }

        public void RestartScan()
        {
            if (mCameraSource == null)
            {
                return;
            }

            overlay.Visibility = ViewStates.Gone;
            StartCameraSource();

        }

        #region Overlay

        // Adds the product immediately and counts it in the controller. It then shows an overlay
        // with no buttons, which closes itself by restarting the scan after 3000 ms.
        private void ShowNewMedicineAdded(MedicineScanResult result)
        {
            UserProduct.AddUserProduct(result.Barcode.Article.guid, UserProductType.User, UserProductAdded);
            ScannerController.Add(result.Barcode.barcode);
            SetOverlay(Resource.Mipmap.bottle_ok, result.ArticleTitle, result.ArticleSubTitle, null);

            new Handler().PostDelayed(() =>
                {
                    RestartScan();
                },
                3000);
        }

        // Keeps the result so that the buttons know what to act on: left adds the similar product
        // alongside, right replaces an existing one.
        private void ShowReplaceDialog(MedicineScanResult result)
        {
            _lastResult = result;
            SetOverlay(Resource.Mipmap.bottle_warning, result.ArticleTitle, result.ArticleSubTitle,
                MedicineScanResources.SimilarProductAddedExplanation,
                MedicineScanResources.AddCaps,
                MedicineScanResources.ReplaceCaps);
        }

        // Left cancels and resumes scanning; right opens the manual request dialog with the
        // scanned barcode.
        private void ShowUnknownMedicine(MedicineScanResult result)
        {
            Fb.Log("barcode_medicine_not_found");
            _lastResult = result;
            SetOverlay(Resource.Mipmap.bottle_error, null, result.Barcode.barcode, MedicineScanResources.UnknownProductExplanation,
                MedicineScanResources.CancelCaps,
                MedicineScanResources.ManualCaps);
        }


        // For SimilarBarcode, the product is added with a callback that passes null to the
        // permission delegate, where the right button passes the product to replace. For Unknown,
        // scanning simply resumes. The pending result is cleared in every case.
        private void btnLeftClick(object sender, EventArgs eventArgs)
        {
            var lastType = _lastResult?.Type;
            if (lastType != null)
            {
                switch (lastType)
                {
                    case MedicineScanResultType.SimilarBarcode:
                        UserProduct.AddUserProduct(_lastResult.Value.Barcode.Article.guid, UserProductType.User, UserProductAdded, (products, product, permission) => permission(null));

                        RestartScan();
                        ScannerController.Add(_lastResult.Value.Barcode.barcode);
                        break;
                    case MedicineScanResultType.Unknown:
                        RestartScan();
                        break;
                }
            }

            _lastResult = null;
        }

        // _lastResult is not cleared here, because the callbacks below read it later, possibly
        // only after the user picks from a dialog.
        private void btnRightClick(object sender, EventArgs eventArgs)
        {
            var lastType = _lastResult?.Type;
            if (lastType != null)
            {
                switch (lastType)
                {
                    case MedicineScanResultType.SimilarBarcode:
                        UserProduct.AddUserProduct(_lastResult.Value.Barcode.Article.guid, UserProductType.User, UserProductAdded, (products, product, permission) =>
                        {
                            // With one candidate it is replaced directly; with several, the user
                            // picks one from a list labelled with name and brand.
                            if (products.Count == 1)
                            {
                                ScannerController.Replace(products[0], _lastResult?.Barcode.barcode);
                                permission(products[0]);
                                RestartScan();
                            }
                            else
                            {
                                List<string> names = new List<string>();
                                foreach (UserProduct prod in products)
                                {
                                    names.Add(prod.Name + ", " + prod.BrandLabelText);
                                }
                                new AlertDialog.Builder(this).SetTitle(GetString(Resource.String.SelectOneProduct)).SetItems(names.ToArray(), (s, e) =>
                                {
                                    // e.Which is the tapped row, and it matches products because
                                    // names was filled in the same order.
                                    var prod = products[e.Which];
                                    ScannerController.Replace(prod, _lastResult?.Barcode.barcode);
                                    permission(prod);
                                    RestartScan();
                                }).Show();
                            }
                        });
                        break;
                    case MedicineScanResultType.Unknown:
                        // The callback registers the chosen product with the controller under the
                        // scanned barcode and reports it as a successful addition, so single-pick
                        // and intake handling apply just as for scanned products.
                        AddMedicineHelper.MedicineRequestDialog(
                            this, product =>
                            {
                                ScannerController.Add(product, _lastResult?.Barcode);

                                RestartScan();
                                UserProductAdded(product, UserProduct.AddUserProductResult.Success);
                                }, _lastResult.Value.Barcode.barcode, false);
                        break;
                }
            }

        }

        // Reached from every addition path. The two flags are checked independently: in
        // single-pick mode the product id is returned under two keys and the activity finishes,
        // and with addToIntake also set, prescription setup is started as well.
        private void UserProductAdded(ILocalUserProduct userProduct, UserProduct.AddUserProductResult result)
        {
            if (scanSingleMedicine)
            {
                var data = new Intent();
                data.PutExtra("UserProductId", userProduct.Id);
                data.PutExtra("keyResultData", userProduct.Id);
                SetResult(Result.Ok, data);
                Finish();
            }

            if (addToIntake)
            {
                StartActivity(Components.Intake.Activities.PrescriptionSetupActivity.NewIntent(this,ConstructorType.Manually, userProduct.Id, null));
            }
        }

        // A null title, subtitle or explanation hides that line. The button row appears only when
        // both labels are given, which is how ShowNewMedicineAdded gets an overlay without
        // buttons.
        private void SetOverlay(int imageResource, string title, string subtitle, string explanation, string button1 = null, string button2 = null)
        {
            imgOverlayIcon.SetImageResource(imageResource);

            txtOverlayTitle.Visibility = title == null ? ViewStates.Gone : ViewStates.Visible;
            txtOverlayTitle.Text = title ?? "";

            txtOverlaySubtitle.Visibility = subtitle == null ? ViewStates.Gone : ViewStates.Visible;
            txtOverlaySubtitle.Text = subtitle ?? "";

            txtOverlayExplenation.Visibility = explanation == null ? ViewStates.Gone : ViewStates.Visible;
            txtOverlayExplenation.Text = explanation ?? "";

            if (button1 == null || button2 == null)
            {
                llOverlayButtons.Visibility = ViewStates.Gone;
            }
            else
            {
                llOverlayButtons.Visibility = ViewStates.Visible;
                btnLeft.Text = button1;
                btnRight.Text = button2;
            }
            overlay.Visibility = ViewStates.Visible;
        }
        #endregion
        #region MultiProcessor

        // Factory that the MultiProcessor calls for one tracker per detected barcode; the icon
        // bitmap is decoded once here and shared by every graphic it creates.
        private class GraphicBarcodeTrackerFactory : Java.Lang.Object, MultiProcessor.IFactory
        {
            public GraphicOverlay Overlay { get; private set; }

            private Bitmap icon;
            private BarcodeScannerActivity _activity;

            public GraphicBarcodeTrackerFactory(GraphicOverlay overlay, BarcodeScannerActivity activity)
            {
                Overlay = overlay;
                _activity = activity;
                icon = BitmapFactory.DecodeResource(_activity.Resources, Resource.Mipmap.barcode_id);

            }

            Tracker GraphicBarcodeTracker;

            public Tracker Create(Java.Lang.Object item)
            {
                // Each tracker gets its own graphic, so several codes in view are drawn
                // independently.
                BarcodeGraphic graphic = new BarcodeGraphic(Overlay, icon);

                return new GraphicBarcodeTracker(Overlay, graphic, _activity);
            }

        }

        // Follows one barcode across frames: OnNewItem looks it up once, OnUpdate redraws it with
        // the stored result, and OnDone removes its graphic.
        private class GraphicBarcodeTracker : Tracker
        {
            private GraphicOverlay mOverlay;
            private BarcodeGraphic mBarcodeGraphic;
            BarcodeScannerActivity _activity;
            MedicineScanResult? _result;
            public GraphicBarcodeTracker(GraphicOverlay overlay, BarcodeGraphic barcodeGraphic, BarcodeScannerActivity activity)
            {
                mOverlay = overlay;
                mBarcodeGraphic = barcodeGraphic;
                _activity = activity;
            }

            public override void OnNewItem(int idValue, Java.Lang.Object item)
            {
                Fb.Log("medicine_barcode_scanned");
                mBarcodeGraphic.Id = idValue;
                Barcode barcode = item.JavaCast<Barcode>();
                // The lookup runs off the UI thread; only the graphic update and the overlay
                // handling are posted back with RunOnUiThread, because views may only be touched
                // there.
                Task.Run(() =>
                {
                    // DataMatrix codes are scanned as GS1 and every other format as Normal.
                    BarcodeType type = barcode.Format == BarcodeFormat.DataMatrix ? BarcodeType.GS1 : BarcodeType.Normal;

                    _result = _activity.ScannerController.Scan(barcode.RawValue, type);
                    _activity.RunOnUiThread(() =>
                    {
                        mBarcodeGraphic.UpdateMedicine(barcode, _result);
                        // A null result from Scan still updates the graphic but shows no overlay.
                        if (_result != null)
                            _activity.ShowNewMedicine((MedicineScanResult)_result);
                    });
                });
            }

            public override void OnUpdate(Android.Gms.Vision.Detector.Detections detections, Java.Lang.Object item)
            {
                // Until the background lookup finishes, _result is still null, so the graphic is
                // updated with a null result.
                mOverlay.Add(mBarcodeGraphic);
                Barcode barcode = item.JavaCast<Barcode>();
                mBarcodeGraphic.UpdateMedicine(barcode, _result);
            }

            public override void OnMissing(Android.Gms.Vision.Detector.Detections detections)
            {

            }

            public override void OnDone()
            {
                // Removes this tracker's graphic once the detector stops following the barcode.
                mOverlay.Remove(mBarcodeGraphic);
            }
        }
        #endregion Barcode
    }
}
