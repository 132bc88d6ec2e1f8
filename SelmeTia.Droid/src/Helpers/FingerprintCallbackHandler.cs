/*
 * Turns each of the four fingerprint authentication events into one call of the stored callback,
 * so a caller switches on a single event code instead of overriding four methods; a null callback
 * makes every event do nothing.
 */
using System;
using Android.Support.V4.Hardware.Fingerprint;

namespace SelmeTia.Droid.Helpers
{
    /// <summary>
    /// Hands the reader's answers to one callback: (AuthenticationError/Failed/Help/Succeeded, message id).
    /// </summary>
    public class FingerprintCallbackHandler : FingerprintManagerCompat.AuthenticationCallback
    {
        /// <summary>
        /// These codes are the callback's first argument and callers compare against them, so their
        /// values must stay distinct.
        /// </summary>
        public const int AuthenticationError = 0;
        public const int AuthenticationFailed = 1;
        public const int AuthenticationHelp = 2;
        public const int AuthenticationSucceeded = 3;

        private readonly Action<int, int> _callback;

        public FingerprintCallbackHandler(Action<int, int> callback)
        {
            _callback = callback;
        }

        public override void OnAuthenticationError(int errMsgId, Java.Lang.ICharSequence errString)
        {
            // Only the numeric id is passed on and the readable errString is dropped, so the
            // callback has to interpret the id itself.
            _callback?.Invoke(AuthenticationError, errMsgId);
        }

        public override void OnAuthenticationFailed()
        {
            // A failed read carries no message id, so 0 is sent.
            _callback?.Invoke(AuthenticationFailed, 0);
        }

        public override void OnAuthenticationHelp(int helpMsgId, Java.Lang.ICharSequence helpString)
        {
            _callback?.Invoke(AuthenticationHelp, helpMsgId);
        }

        public override void OnAuthenticationSucceeded(FingerprintManagerCompat.AuthenticationResult result)
        {
            // The result object is ignored; the callback only learns that a finger matched.
            _callback?.Invoke(AuthenticationSucceeded, 0);
        }
    }
}
