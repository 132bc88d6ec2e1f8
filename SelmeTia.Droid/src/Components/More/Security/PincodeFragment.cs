/*
 * Runs a PIN-entry screen with a numeric pad in one of four modes: setting a new PIN, changing it,
 * unlocking a locked app, or unlocking before continuing to a target. Each digit click goes
 * through OnNumPadClick to a mode handler, which calls GoToNextDot to append the digit to the
 * shared pin string and fill one dot. When enough digits are in, the handler either enables the
 * positive button or checks the PIN at once. The pin, dot, phase and ignore flags are shared by
 * the handlers, and Reset clears them after an error. Outcomes go to the host activity through
 * IResultReceiver, and in the two lock modes a fingerprint listener can report the same outcomes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Preferences;
using Android.Runtime;
using Android.Support.V4.Hardware.Fingerprint;
using Android.Support.V4.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using SelmeTia.Droid.Helpers;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Text;
using FingerprintState = Android.Hardware.Fingerprint.FingerprintState;

namespace SelmeTia.Droid.Components.More.Security
{
    public class PincodeFragment : Android.App.Fragment
    {
        /// <summary>
        /// Public key names; Instantiate and OnCreateView store and read the arguments under their
        /// own literal keys ("Mode", "Target", "ButtonControlledUnlock"), not under these values.
        /// </summary>
        public const string MODE = "MODE";
        public const string TARGET = "TARGET";
        /// <summary>
        /// Mode values passed to Instantiate; OnNumPadClick, OnPositiveButtonClick and SetViewMode
        /// switch on them, and other values fall to their empty default branches.
        /// </summary>
        public const int ENABLING_PIN_LOCK = 0;
        public const int CHANGING_PINCODE = 1;
        public const int LOCKED = 2;
        public const int UNLOCK_TO_CONTINUE = 3;
        /// <summary>
        /// Result codes sent to IResultReceiver.ResultCallback; only RESULT_CAN_CONTINUE is sent
        /// together with the target.
        /// </summary>
        public const int RESULT_PIN_LOCK_ENABLED = 4;
        public const int RESULT_CHANGED_PINCODE = 5;
        public const int RESULT_CANCEL = 6;
        public const int RESULT_UNLOCKED = 7;
        public const int RESULT_CAN_CONTINUE = 8;
        SecurityHelper securityHelper;
        View numPad;
        /// <summary>
        /// Backgrounds of the four PIN dots; a dot's position in this list, not its view id,
        /// decides which dot a digit fills.
        /// </summary>
        List<Android.Graphics.Drawables.GradientDrawable> dots;
        TextView tvInstruction, tvFpInstruction;
        Button positiveButton;
        Button cancelButton;
        View view;
        IResultReceiver callbackReceiver;
        Typeface numpadFont;
        /// <summary>
        /// When true, a complete PIN in the lock modes waits for the positive button; when false,
        /// the check runs as soon as the last digit is typed.
        /// </summary>
        bool buttonControlledUnlock;
        /// <summary>
        /// Set by ChangeToContinueButton and ChangeToConfirmButton to record which label the
        /// positive button was last given.
        /// </summary>
        bool isContinue;
        TextSwitcher textSwitcher;
        /// <summary>
        /// dot counts the digits typed so far. In the enabling and changing flows it runs from 0 to
        /// 2 * pinLength across both entries, so dot % pinLength picks the dot to fill.
        /// </summary>
        int mode, dot, pinLength;
        /// <summary>
        /// Digits typed so far as text; in phase 2 of enabling it holds the first PIN followed by
        /// the repeat.
        /// </summary>
        string pin;

        /// <summary>
        /// Colours read once in OnCreateView; setDot and nonSetDot are the fill colours for typed
        /// and empty dots.
        /// </summary>
        Android.Graphics.Color darkGray, white, red, gray, teal500, teal700, teal900, setDot, nonSetDot, dotStrokeColor;
        /// <summary>
        /// ignoreNumKeys blocks digit input once a PIN is complete or while an error is shown;
        /// ignoreBackButton blocks backspace during the error delay.
        /// </summary>
        bool ignoreNumKeys, ignoreBackButton;
        /// <summary>
        /// Passed back unchanged with RESULT_CAN_CONTINUE so the host knows where to continue; -1
        /// when none was given.
        /// </summary>
        int target;
        /// <summary>
        /// Phase of the enabling and changing flows: 1 while the first PIN is typed, 2 while the
        /// repeat is typed and confirmed.
        /// </summary>
        int phase = 1;
        /// <summary>
        /// Created by ListenForFingerprints and cancelled on success, on the cancel button or from
        /// the host; it stays null when no fingerprint listening was started.
        /// </summary>
        CancellationSignal cancellationSignal;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// Packs the mode, target and button-controlled flag into the fragment arguments, so they
        /// can be read back in OnCreateView under the same keys.
        /// </summary>
        public static PincodeFragment Instantiate(int mode, int target = -1, bool buttonControlledUnlock = false)
        {
            Bundle args = new Bundle();
            args.PutInt("Mode", mode);
            args.PutInt("Target", target);
            args.PutBoolean("ButtonControlledUnlock", buttonControlledUnlock);

            PincodeFragment fragment = new PincodeFragment();
            fragment.Arguments = args;

            return fragment;
        }

        public override void OnAttach(Activity activity)
        {
            base.OnAttach(activity);

            // The host activity must implement IResultReceiver; otherwise the cast yields null and
            // every later ResultCallback call throws.
            callbackReceiver = activity as IResultReceiver;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            view = inflater.Inflate(Resource.Layout.fragment_pincode, container, false);

            // The keys must match the ones written in Instantiate; a missing int reads as 0, which
            // is ENABLING_PIN_LOCK.
            mode = Arguments.GetInt("Mode");
            target = Arguments.GetInt("Target");
            buttonControlledUnlock = Arguments.GetBoolean("ButtonControlledUnlock");

            securityHelper = new SecurityHelper();
            numPad = view.FindViewById(Resource.Id.fragment_pincode_included_numpad_layout);
            dots = new List<Android.Graphics.Drawables.GradientDrawable>();
            
            AssetManager assetManager = Activity.Assets;
            numpadFont = Typeface.CreateFromAsset(assetManager, "fonts/HelveticaThn.ttf");

            // The instruction text and the dots are looked up on the host activity, not on the
            // inflated view, so the activity's layout must contain these ids.
            tvInstruction = Activity.FindViewById<TextView>(Resource.Id.fragment_pincode_tv_instruction);
            tvInstruction.SetTypeface(numpadFont, TypefaceStyle.Normal);

            tvFpInstruction = view.FindViewById<TextView>(Resource.Id.fragment_pincode_tv_message);
            tvFpInstruction.SetTypeface(numpadFont, TypefaceStyle.Normal);
            
            // pinLength drives every completion test and the dot % pinLength index; with four dots
            // in the list, positions 0 to 3 are the ones that can be filled.
            pinLength = securityHelper.GetPinLength(Activity);

            positiveButton = view.FindViewById<Button>(Resource.Id.fragment_pincode_included_numpad_button_confirm);
            cancelButton = view.FindViewById<Button>(Resource.Id.fragment_pincode_included_numpad_button_cancel);

            // List positions follow the order of these four calls, so position 1 is the view with
            // id dot_3 and position 2 is dot_2.
            dots.Add((Android.Graphics.Drawables.GradientDrawable)Activity.FindViewById<ImageView>(Resource.Id.fragment_pincode_dot_1).Drawable);
            dots.Add((Android.Graphics.Drawables.GradientDrawable)Activity.FindViewById<ImageView>(Resource.Id.fragment_pincode_dot_3).Drawable);
            dots.Add((Android.Graphics.Drawables.GradientDrawable)Activity.FindViewById<ImageView>(Resource.Id.fragment_pincode_dot_2).Drawable);
            dots.Add((Android.Graphics.Drawables.GradientDrawable)Activity.FindViewById<ImageView>(Resource.Id.fragment_pincode_dot_4).Drawable);

            ResourceHelper resourceHelper = ResourceHelper.GetInstance;
            gray = new Android.Graphics.Color(Android.Graphics.Color.Gray);
            darkGray = resourceHelper.GetColor(Activity, Resource.Color.material_gray_800);
            white = new Android.Graphics.Color(Android.Graphics.Color.White);
            red = new Android.Graphics.Color(Android.Graphics.Color.Red);
            teal500 = resourceHelper.GetColor(Activity, Resource.Color.teal_500);
            teal700 = resourceHelper.GetColor(Activity, Resource.Color.teal_700);
            teal900 = resourceHelper.GetColor(Activity, Resource.Color.teal_900);

            setDot = white;
            nonSetDot = teal700;
            dotStrokeColor = teal900;

            // Puts the dots, the instruction text and the buttons into their starting state before
            // any digit is typed; SetViewMode runs before SetButtons so labels and visibility are
            // set before the click handlers are attached.
            SetDotsAlpha(180);
            tvInstruction.SetTextColor(white);
            SetAllDotsColor(nonSetDot);
            SetAllDotsStroke(dotStrokeColor);
            SetViewMode();
            SetButtons();

            numPad.FindViewById<ImageView>(Resource.Id.fragment_pincode_included_numpad_button_backspace).SetColorFilter(gray, PorterDuff.Mode.SrcAtop);

            Activity.FindViewById<ImageView>(Resource.Id.activity_login_toolbar_locked_imageView_topRight).SetColorFilter(Android.Graphics.Color.White, PorterDuff.Mode.SrcAtop);

            // The counters are cleared here, after the views are set up, so each newly created
            // view starts with an empty entry.
            dot = 0;
            pin = "";
            ignoreNumKeys = ignoreBackButton = false;

            // Fingerprint unlock is offered only in the two lock modes, and only when the user
            // enabled it and the helper reports that the device can use it; otherwise the
            // fingerprint message and circle image are hidden.
            if ((mode == LOCKED || mode == UNLOCK_TO_CONTINUE) && securityHelper.IsFingerprintLockSet(Activity) && securityHelper.CanUseFingerprint(Activity) && securityHelper.PhoneSupportsFingerprint(Activity))
            {
                ListenForFingerprints();
            }
            else
            {
                tvFpInstruction.Visibility = ViewStates.Gone;
                view.FindViewById<ImageView>(Resource.Id.fragment_pincode_imgCircle).Visibility = ViewStates.Gone;
            }     

            return view;
        }

        /// <summary>
        /// Lets the host stop fingerprint listening, for example when it dismisses the fragment; it
        /// does nothing if listening never started.
        /// </summary>
        public void CancelFingerprintSensor()
        {
            if (cancellationSignal != null)
                cancellationSignal.Cancel();
        }

        /// <summary>
        /// Backspace arrives as -1. When backspace is blocked, -1 falls through to the digit
        /// handling and is dropped only because ignoreNumKeys is also set at that point.
        /// </summary>
        void OnNumPadClick(int num)
        {
            if (num == -1 && !ignoreBackButton) //backspace
            {
                ReverseCurrentDot();
                return;
            }
            if (!ignoreNumKeys)
            {
                switch (mode)
                {
                    case ENABLING_PIN_LOCK: OnNumPadClickEnabling(num); break;
                    case CHANGING_PINCODE: OnNumPadClickChanging(num); break;
                    case LOCKED: OnNumPadClickLocked(num); break;
                    case UNLOCK_TO_CONTINUE: OnNumPadClickToContinue(num); break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Serves both entries of the set-PIN flow. With pinLength 4, dot reaches 4 after the first
        /// PIN and 8 after the repeat; each time, the keys lock and the positive button is enabled
        /// to move on or confirm.
        /// </summary>
        void OnNumPadClickEnabling(int num)
        {
            GoToNextDot(num);
            if (dot == pinLength)
            {
                ignoreNumKeys = true;
                EnablePositiveButton();
            }
            else if (dot == 2 * pinLength)
            {
                ignoreNumKeys = true;
                EnablePositiveButton();
            }
        }

        void OnNumPadClickChanging(int num)
        {
            OnNumPadClickEnabling(num);
        }

        /// <summary>
        /// The dot &lt; pinLength test stops a fifth digit when pinLength is 4, even before
        /// ignoreNumKeys is set.
        /// </summary>
        void OnNumPadClickLocked(int num)
        {
            if (dot < pinLength)
            {
                GoToNextDot(num);
                if (dot == pinLength)
                {
                    ignoreNumKeys = true;
                    if (buttonControlledUnlock)
                    {
                        EnablePositiveButton();
                        return;
                    }
                    // Without a button, the PIN is checked as soon as the last digit is typed.
                    OnPositiveButtonClickUnlocking();
                }
            }
        }

        void OnNumPadClickToContinue(int num)
        {
            if (dot < pinLength)
            {
                GoToNextDot(num);
                if (dot == pinLength)
                {
                    ignoreNumKeys = true;
                    if (buttonControlledUnlock)
                    {
                        EnablePositiveButton();
                        return;
                    }
                    // Same automatic check as the locked mode, but success reports
                    // RESULT_CAN_CONTINUE with the target instead of marking the app active.
                    OnPositiveButtonToContinue();
                }
            }
        }

        /// <summary>
        /// Called only from the positive button's click handler, which can fire only while
        /// EnablePositiveButton has it enabled.
        /// </summary>
        void OnPositiveButtonClick()
        {
            switch (mode)
            {
                case ENABLING_PIN_LOCK: OnPositiveButtonClickEnabling(); break;
                case CHANGING_PINCODE: OnPositiveButtonClickChanging(); break;
                case LOCKED: OnPositiveButtonClickUnlocking(); break;
                case UNLOCK_TO_CONTINUE: OnPositiveButtonToContinue(); break;
                default: break;
            }
        }

        /// <summary>
        /// Phase 1 keeps pin and dot and only clears the dot colours, so the repeat is appended
        /// after the first PIN and fills the same dots again.
        /// </summary>
        void OnPositiveButtonClickEnabling()
        {
            if (phase == 1)
            {
                ResetDots();
                tvInstruction.Text = GetString(Resource.String.pincode_confirm_repeat);

                DisablePositiveButton();
                positiveButton.Text = GetString(Resource.String.pincode_confirm);

                ignoreNumKeys = false;

                phase = 2;
            }
            else if (phase == 2)//confirm
            {
                // With pinLength 4 and pin "12341234", first is "1234" (start 0) and second is
                // "1234" (start 4), so they match and the new PIN and lock are saved.
                string first = pin.Substring(0, pinLength);
                string second = pin.Substring(pinLength, pinLength);

                if (first.Equals(second))
                {
                    securityHelper.SetNewPincode(Activity, first);
                    securityHelper.SetPincodeLock(Activity);

                    callbackReceiver.ResultCallback(RESULT_PIN_LOCK_ENABLED);

                }
                else
                {
                    // On a mismatch, the text and dots turn red and input is blocked; after 2000
                    // ms the text returns to the example prompt in white.
                    tvInstruction.Text = GetString(Resource.String.pincode_do_not_match);
                    tvInstruction.SetTextColor(red);
                    SetAllDotsColor(red);
                    SetAllDotsStroke(red);
                    ignoreBackButton = true;
                    DisablePositiveButton();

                    positiveButton.Text = GetString(Resource.String.pincode_continue);

                    // After the delay, the continuation clears pin and dot and returns to phase 1,
                    // so the user must type both PINs again.
                    Task.WhenAll(new Task<bool>[] { SetTextViewColorAndTextWithDelay(tvInstruction, GetString(Resource.String.pincode_example), white, 2000) }).ContinueWith(arg =>
                    {
                        Reset();
                        ignoreNumKeys = false;
                        ignoreBackButton = false;
                        phase = 1;
                    });
                }
            }
        }

        void OnPositiveButtonClickChanging()
        {
            OnPositiveButtonClickEnabling();
        }

        /// <summary>
        /// On success the helper marks the app active before the host is told; on failure the red
        /// state stays for 2000 ms, then the entry is cleared and input allowed again.
        /// </summary>
        void OnPositiveButtonClickUnlocking()
        {
            if (securityHelper.IsCorrectPincode(Activity, pin))
            {
                securityHelper.SetActive(Activity);
                callbackReceiver.ResultCallback(RESULT_UNLOCKED);
                return;
            }
            else
            {
                tvInstruction.Text = GetString(Resource.String.pincode_wrong);
                tvInstruction.SetTextColor(red);
                SetAllDotsColor(red);
                SetAllDotsStroke(red);
                ignoreBackButton = true;
                DisablePositiveButton();

                // The continuation runs after the delayed colour change has finished, so Reset
                // only clears the dots once the text is white again.
                Task.WhenAll(new Task<bool>[] { SetTextViewColorWithDelay(tvInstruction, white, 2000) }).ContinueWith(arg =>
                {
                    Reset();
                    ignoreNumKeys = false;
                    ignoreBackButton = false;
                });
            }
        }

        /// <summary>
        /// Unlike the locked path, success here does not call SetActive; it only hands the target
        /// back to the host.
        /// </summary>
        void OnPositiveButtonToContinue()
        {
            if (securityHelper.IsCorrectPincode(Activity, pin))
            {
                callbackReceiver.ResultCallback(RESULT_CAN_CONTINUE, target);
            }
            else
            {
                tvInstruction.Text = GetString(Resource.String.pincode_wrong);
                tvInstruction.SetTextColor(red);
                SetAllDotsColor(red);
                SetAllDotsStroke(red);
                ignoreBackButton = true;
                DisablePositiveButton();

                Task.WhenAll(new Task<bool>[] { SetTextViewColorWithDelay(tvInstruction, white, 2000) }).ContinueWith(arg =>
                {
                    Reset();
                    ignoreNumKeys = false;
                    ignoreBackButton = false;
                });
            }
        }

        /// <summary>
        /// Fingerprint listening is stopped before the host gets RESULT_CANCEL, so no fingerprint
        /// result follows the cancel.
        /// </summary>
        void OnCancelButtonClick()
        {
            if (cancellationSignal != null)
                cancellationSignal.Cancel();

            callbackReceiver.ResultCallback(RESULT_CANCEL);
        }

        /// <summary>
        /// Appends the digit as text and fills the dot for the current position before counting it.
        /// In the repeat phase with pinLength 4, dot 5 fills position 1.
        /// </summary>
        void GoToNextDot(int num)
        {
            pin = pin + num;
            SetDotColor(dots.ElementAt((dot % pinLength)), setDot);
            dot++;
        }

        /// <summary>
        /// Removes the last digit and empties its dot. In the lock modes it works at any length. In
        /// phase 1 of enabling it also works once the PIN is complete, reopening the keys. In phase
        /// 2 it works only while dot &gt; pinLength, so the first PIN cannot be erased from the
        /// repeat.
        /// </summary>
        void ReverseCurrentDot()
        {
            if (pin.Length > 0)
            {
                if (mode == UNLOCK_TO_CONTINUE || mode == LOCKED)//[Locked]
                {
                    // A complete PIN had locked the keys and enabled the button, so removing one
                    // digit undoes both.
                    if (dot == pinLength)
                    {
                        ignoreNumKeys = false;
                        DisablePositiveButton();
                    }
                    pin = pin.Substring(0, pin.Length - 1);
                    dot--;
                    // In the lock modes dot never exceeds pinLength, so it can index the list
                    // directly after the decrement.
                    SetDotColor(dots.ElementAt(dot), nonSetDot);
                }
                else if (phase == 1)
                {
                    if (dot == pinLength)
                    {
                        ignoreNumKeys = false;
                        DisablePositiveButton();
                    }
                    pin = pin.Substring(0, pin.Length - 1);
                    dot--;
                    SetDotColor(dots.ElementAt(dot % pinLength), nonSetDot);
                }
                else if (dot > pinLength)
                {
                    ignoreNumKeys = false;
                    DisablePositiveButton();
                    pin = pin.Substring(0, pin.Length - 1);
                    dot--;
                    SetDotColor(dots.ElementAt(dot % pinLength), nonSetDot);
                }
            }
        }

        void SetDotsAlpha(int alpha)
        {
            foreach (var imageView in dots)
            {
                SetDotAlpha(imageView, alpha);
            }
        }

        /// <summary>
        /// Drawable changes are posted with RunOnUiThread so the dot helpers can also be called
        /// from the delayed continuations.
        /// </summary>
        void SetDotAlpha(Android.Graphics.Drawables.GradientDrawable d, int alpha)
        {
            Activity.RunOnUiThread(() =>
            {
                d.SetAlpha(alpha);
            });
        }

        void SetDotStroke(Android.Graphics.Drawables.GradientDrawable d, Android.Graphics.Color color, int width = 3)
        {
            Activity.RunOnUiThread(() =>
            {
                d.SetStroke(width, color);
            });
        }

        void SetDotColor(Android.Graphics.Drawables.GradientDrawable d, Android.Graphics.Color color)
        {
            Activity.RunOnUiThread(() =>
            {
                d.SetColor(color);
            });
        }

        /// <summary>
        /// Targets the most recently filled dot: with dot 3 and pinLength 4, it colours position 2.
        /// </summary>
        void SetCurrentDotColor(Android.Graphics.Color color)
        {
            SetDotColor(dots.ElementAt((dot % pinLength) - 1), color);
        }

        void SetAllDotsStroke(Android.Graphics.Color color, int width = 3)
        {
            foreach (var imageView in dots)
            {
                SetDotStroke(imageView, color, width);
            }
        }

        void SetAllDotsColor(Android.Graphics.Color color)
        {
            foreach (var imageView in dots)
            {
                SetDotColor(imageView, color);
            }
        }

        /// <summary>
        /// Starts fingerprint authentication with no crypto object, flag 0 and no handler; every
        /// result is routed through FingerprintCallbackHandler to
        /// HandleFingerprintCallbackResponse.
        /// </summary>
        void ListenForFingerprints()
        {
            cancellationSignal = new CancellationSignal();

            FingerprintManagerCompat manager = FingerprintManagerCompat.From(Activity);
            FingerprintManagerCompat.AuthenticationCallback resultCallback = new FingerprintCallbackHandler(HandleFingerprintCallbackResponse);
            manager.Authenticate(null, 0, cancellationSignal, resultCallback, null);
        }

        /// <summary>
        /// The response codes come from FingerprintCallbackHandler; errMsgId carries the error or
        /// help code and is passed on only to those two handlers.
        /// </summary>
        void HandleFingerprintCallbackResponse(int response, int errMsgId)
        {
            switch (response)
            {
                case FingerprintCallbackHandler.AuthenticationError: HandleFingerprintErrorResponse(errMsgId); break;
                case FingerprintCallbackHandler.AuthenticationFailed: HandleFingerprintFailedResponse(); break;
                case FingerprintCallbackHandler.AuthenticationHelp: HandleFingerprintHelpResponse(errMsgId); break;
                case FingerprintCallbackHandler.AuthenticationSucceeded: HandleFingerprintSucceededResponse(); break;
            }
        }

        /// <summary>
        /// Returns early when the fragment is no longer attached, since the strings and the
        /// animation need the activity. Codes without a string of their own show the
        /// unable-to-process text.
        /// </summary>
        void HandleFingerprintErrorResponse(int errMsgId)
        {
            string errMsg = string.Empty;

            if (Activity == null)
                return;

            switch ((FingerprintState)errMsgId)
            {
                case FingerprintState.ErrorLockout: errMsg = Activity.GetString(Resource.String.fingerprint_error_lockout); break;
                case FingerprintState.ErrorUnableToProcess: errMsg = Activity.GetString(Resource.String.fingerprint_error_unable_to_process); break;
                case FingerprintState.ErrorTimeout: errMsg = Activity.GetString(Resource.String.fingerprint_error_timeout); break;
                case FingerprintState.ErrorNoSpace: errMsg = Activity.GetString(Resource.String.fingerprint_error_no_space); break;
                case FingerprintState.ErrorHwUnavailable: errMsg = Activity.GetString(Resource.String.fingerprint_error_hw_unavailable); break;
                case FingerprintState.ErrorCanceled: errMsg = Activity.GetString(Resource.String.fingerprint_error_canceled); break;
                default: errMsg = Activity.GetString(Resource.String.fingerprint_error_unable_to_process); break;
            }

            Animation shakeAnimation = AnimationUtils.LoadAnimation(Activity, Resource.Animation.shake);
            tvFpInstruction.Text = errMsg;
            tvFpInstruction.StartAnimation(shakeAnimation);
        }

        /// <summary>
        /// Shows the failure text with a shake; listening goes on, so the user can try another
        /// finger.
        /// </summary>
        void HandleFingerprintFailedResponse()
        {
            if (Activity == null)
                return;

            Animation shakeAnimation = AnimationUtils.LoadAnimation(Activity, Resource.Animation.shake);
            tvFpInstruction.Text = GetString(Resource.String.fingerprint_failed);
            tvFpInstruction.StartAnimation(shakeAnimation);
        }

        /// <summary>
        /// Help codes without a string of their own fall back to the insufficient-image text.
        /// </summary>
        void HandleFingerprintHelpResponse(int helpMsgId)
        {
            if (Activity == null)
                return;

            string helpMsg = string.Empty;

            switch ((FingerprintState)helpMsgId)
            {
                case FingerprintState.AcquiredPartial: helpMsg = Activity.GetString(Resource.String.fingerprint_help_partial); break;
                case FingerprintState.AcquiredTooFast: helpMsg = Activity.GetString(Resource.String.fingerprint_help_too_fast); break;
                case FingerprintState.AcquiredTooSlow: helpMsg = Activity.GetString(Resource.String.fingerprint_help_too_slow); break;
                case FingerprintState.AcquiredImagerDirty: helpMsg = Activity.GetString(Resource.String.fingerprint_help_too_dirty); break;
                case FingerprintState.AcquiredInsufficient: helpMsg = Activity.GetString(Resource.String.fingerprint_help_insufficient); break;
                default: helpMsg = Activity.GetString(Resource.String.fingerprint_help_insufficient); break;
            }

            Animation shakeAnimation = AnimationUtils.LoadAnimation(Activity, Resource.Animation.shake);
            tvFpInstruction.Text = helpMsg;
            tvFpInstruction.StartAnimation(shakeAnimation);
        }

        /// <summary>
        /// Cancels the sensor first so that no further callbacks arrive, then reports the same
        /// result the PIN path would for the current mode.
        /// </summary>
        void HandleFingerprintSucceededResponse()
        {
            cancellationSignal.Cancel();
            if (mode == UNLOCK_TO_CONTINUE) //continuing is different
            {
                callbackReceiver.ResultCallback(RESULT_CAN_CONTINUE, target);
            }
            else if (mode == LOCKED)
            {
                securityHelper.SetActive(Activity);
                callbackReceiver.ResultCallback(RESULT_UNLOCKED);
            }
        }

        /// <summary>
        /// Clears the typed digits and the counter as well as the dot colours; ResetDots alone
        /// keeps pin and dot.
        /// </summary>
        void Reset()
        {
            dot = 0;
            pin = "";
            ResetDots();
        }

        void ResetDots()
        {
            SetDotsAlpha(180);
            SetAllDotsColor(nonSetDot);
            SetAllDotsStroke(dotStrokeColor);
        }

        void SetTextInTextView(TextView tv, string text)
        {
            tv.Text = text;
        }

        /// <summary>
        /// Waits the given milliseconds, then sets the text; the true result lets these helpers be
        /// put into Task&lt;bool&gt; arrays and awaited together.
        /// </summary>
        async Task<bool> SetTextInTextWithDelay(TextView tv, string text, int delayInMillis)
        {
            await Task.Delay(delayInMillis);

            tv.Text = text;

            return true;
        }

        async Task<bool> SetTextViewColorWithDelay(TextView tv, Android.Graphics.Color color, int delayInMillis)
        {
            await Task.Delay(delayInMillis);

            tv.SetTextColor(color);

            return true;
        }

        /// <summary>
        /// The colour is set before the text, so after the delay the prompt changes text and colour
        /// in the same step.
        /// </summary>
        async Task<bool> SetTextViewColorAndTextWithDelay(TextView tv, string text, Android.Graphics.Color color, int delayInMillis)
        {
            await Task.Delay(delayInMillis);

            tv.SetTextColor(color);
            tv.Text = text;

            return true;
        }

        void ChangeToContinueButton()
        {
            positiveButton.Text = GetString(Resource.String.pincode_continue);
            isContinue = true;
        }

        void ChangeToConfirmButton()
        {
            positiveButton.Text = GetString(Resource.String.pincode_confirm);
            isContinue = false;
        }

        /// <summary>
        /// Sets the labels, visibility and starting instruction for the mode read from the
        /// arguments.
        /// </summary>
        void SetViewMode()
        {
            switch (mode)
            {
                case ENABLING_PIN_LOCK: SetEnablePinlockView(); break;
                case CHANGING_PINCODE: SetChangePinView(); break;
                case LOCKED: SetUnlockingView(); break;
                case UNLOCK_TO_CONTINUE: SetContinueThroughLockView(); break;
                default: break;
            }
        }

        void SetEnablePinlockView()
        {
            tvInstruction.Text = Activity.GetString(Resource.String.pincode_example);
            positiveButton.Text = Activity.GetString(Resource.String.pincode_continue);
            ChangeToContinueButton();
            DisablePositiveButton();
        }

        void SetChangePinView()
        {
            tvInstruction.Text = Activity.GetString(Resource.String.pincode_example);
            positiveButton.Text = Activity.GetString(Resource.String.pincode_continue);
            ChangeToContinueButton();
            DisablePositiveButton();
        }

        /// <summary>
        /// With the button flow, the final label is the confirm string, because
        /// ChangeToConfirmButton overwrites the continue text set just before it. Without it, both
        /// buttons are hidden and the PIN is checked automatically.
        /// </summary>
        void SetContinueThroughLockView()
        {
            if (buttonControlledUnlock)
            {
                positiveButton.Text = Activity.GetString(Resource.String.pincode_continue);
                ChangeToConfirmButton();
                DisablePositiveButton();
            }
            else
            {
                cancelButton.Visibility = ViewStates.Gone;
                positiveButton.Visibility = ViewStates.Gone;
            }

            tvInstruction.Text = Activity.GetString(Resource.String.pincode_enter_continue);
        }

        /// <summary>
        /// With the button flow the cancel button stays visible but disabled, so the user cannot
        /// leave the locked screen by cancelling. Without it, both buttons are hidden.
        /// </summary>
        void SetUnlockingView()
        {
            if (buttonControlledUnlock)
            {
                positiveButton.Text = Activity.GetString(Resource.String.pincode_unlock);
                DisableCancelButton();
            }
            else
            {
                cancelButton.Visibility = ViewStates.Gone;
                positiveButton.Visibility = ViewStates.Gone;
            }
            tvInstruction.Text = Activity.GetString(Resource.String.pincode_enter);

        }

        /// <summary>
        /// The normal font and gray text show the disabled state; EnablePositiveButton switches to
        /// bold teal.
        /// </summary>
        void DisablePositiveButton()
        {
            positiveButton.SetTypeface(numpadFont, TypefaceStyle.Normal);
            positiveButton.SetTextColor(gray);
            positiveButton.Enabled = false;
            positiveButton.Clickable = false;
        }

        void EnablePositiveButton()
        {
            positiveButton.SetTypeface(numpadFont, TypefaceStyle.Bold);
            positiveButton.SetTextColor(teal500);
            positiveButton.Enabled = true;
            positiveButton.Clickable = true;
        }

        void DisableCancelButton()
        {
            cancelButton.Enabled = false;
            cancelButton.Clickable = false;
        }

        void EnableCancelButton()
        {
            cancelButton.Enabled = true;
            cancelButton.Clickable = true;
        }

        /// <summary>
        /// Each digit button sends its own value and backspace sends -1, which OnNumPadClick treats
        /// as the erase key.
        /// </summary>
        void SetButtons()
        {
            Button button0 = numPad.FindViewById<Button>(Resource.Id.fragment_pincode_included_numpad_button_0);
            Button button1 = numPad.FindViewById<Button>(Resource.Id.fragment_pincode_included_numpad_button_1);
            Button button2 = numPad.FindViewById<Button>(Resource.Id.fragment_pincode_included_numpad_button_2);
            Button button3 = numPad.FindViewById<Button>(Resource.Id.fragment_pincode_included_numpad_button_3);
            Button button4 = numPad.FindViewById<Button>(Resource.Id.fragment_pincode_included_numpad_button_4);
            Button button5 = numPad.FindViewById<Button>(Resource.Id.fragment_pincode_included_numpad_button_5);
            Button button6 = numPad.FindViewById<Button>(Resource.Id.fragment_pincode_included_numpad_button_6);
            Button button7 = numPad.FindViewById<Button>(Resource.Id.fragment_pincode_included_numpad_button_7);
            Button button8 = numPad.FindViewById<Button>(Resource.Id.fragment_pincode_included_numpad_button_8);
            Button button9 = numPad.FindViewById<Button>(Resource.Id.fragment_pincode_included_numpad_button_9);
            AppCompatImageView buttonBackspace = numPad.FindViewById<AppCompatImageView>(Resource.Id.fragment_pincode_included_numpad_button_backspace);

            button0.Click += (sender, e) =>
            {
                OnNumPadClick(0);
            };

            button1.Click += (sender, e) =>
            {
                OnNumPadClick(1);
            };

            button2.Click += (sender, e) =>
            {
                OnNumPadClick(2);
            };

            button3.Click += (sender, e) =>
            {
                OnNumPadClick(3);
            };

            button4.Click += (sender, e) =>
            {
                OnNumPadClick(4);
            };

            button5.Click += (sender, e) =>
            {
                OnNumPadClick(5);
            };

            button6.Click += (sender, e) =>
            {
                OnNumPadClick(6);
            };

            button7.Click += (sender, e) =>
            {
                OnNumPadClick(7);
            };

            button8.Click += (sender, e) =>
            {
                OnNumPadClick(8);
            };

            button9.Click += (sender, e) =>
            {
                OnNumPadClick(9);
            };

            buttonBackspace.Click += (sender, e) =>
            {
                OnNumPadClick(-1);
            };

            positiveButton.Click += (sender, e) =>
            {
                OnPositiveButtonClick();
            };

            cancelButton.Click += (sender, e) =>
            {
                OnCancelButtonClick();
            };

            button0.SetTypeface(numpadFont, TypefaceStyle.Normal);
            button1.SetTypeface(numpadFont, TypefaceStyle.Normal);
            button2.SetTypeface(numpadFont, TypefaceStyle.Normal);
            button3.SetTypeface(numpadFont, TypefaceStyle.Normal);
            button4.SetTypeface(numpadFont, TypefaceStyle.Normal);
            button5.SetTypeface(numpadFont, TypefaceStyle.Normal);
            button6.SetTypeface(numpadFont, TypefaceStyle.Normal);
            button7.SetTypeface(numpadFont, TypefaceStyle.Normal);
            button8.SetTypeface(numpadFont, TypefaceStyle.Normal);
            button9.SetTypeface(numpadFont, TypefaceStyle.Normal);
            cancelButton.SetTypeface(numpadFont, TypefaceStyle.Bold);
        }       

        /// <summary>
        /// Implemented by the host activity. target defaults to -1 and carries a value only with
        /// RESULT_CAN_CONTINUE.
        /// </summary>
        public interface IResultReceiver
        {
            void ResultCallback(int result, int target = -1);
        }
    }
}
