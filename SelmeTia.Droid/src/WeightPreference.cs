/*
 * Shows a dialog for editing one weight value and stores it as a float preference.
 * OnSetInitialValue loads the stored float or stores the default. OnBindDialogView puts the value
 * into the dialog's EditText with one decimal, and a positive close parses the text back, stores
 * it and notifies listeners. While the dialog is open, the typed value passes through instance
 * state in SavedState so it can be shown again.
 */
using System;
using System.Globalization;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace SelmeTia.Droid
{
    public class WeightPreference : DialogPreference
    {
        float weight;
        EditText etWeight;
        SelmeTia.Models.UserDB.PersonalInfo.PersonalInfo personalInfo;

        public WeightPreference(Context context, IAttributeSet attrs) : base(context, attrs) => init(attrs, context);
        public WeightPreference(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) => init(attrs, context);

        void init(IAttributeSet attrs, Context context)
        {
            DialogLayoutResource = Resource.Layout.dialog_weight;
            SetPositiveButtonText(Resource.String.dialog_weight_btnText);
            SetNegativeButtonText(Resource.String.dialog_weight_btnTextNegative);
            // Persistent makes PersistFloat and GetPersistedFloat use the preference store.
            Persistent = true;
        }

        #region DialogPreference lifecycle
        protected override IParcelable OnSaveInstanceState()
        {
            var superState = base.OnSaveInstanceState();

            // A closed dialog, or typed text that fails invariant parsing, saves 0, which a
            // restore shows as "0.0".
            if (Dialog != null && etWeight != null && float.TryParse(etWeight.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out float currentWeight))
                return new SavedState(superState) { weight = currentWeight };
            else
                return new SavedState(superState) { weight = 0f };
        }

        protected override void OnRestoreInstanceState(IParcelable state)
        {
            // new SavedState(state).GetType() is always SavedState, so only SavedState objects are
            // unpacked; any other state goes to the base as it is.
            if (state == null || !state.GetType().Equals(new SavedState(state).GetType()))
            {
                base.OnRestoreInstanceState(state);
                return;
            }
            SavedState s = (SavedState)state;
            base.OnRestoreInstanceState(s.SuperState);
            if ((Dialog != null) && (etWeight != null))
            {
                etWeight.Text = s.weight.ToString("F1", CultureInfo.InvariantCulture);
                etWeight.SetSelection(etWeight.Text.Length);
            }
        }

        protected override void OnBindView(View view)
        {
            base.OnBindView(view);

            // etWeight exists only after the dialog has been bound once.
            if (etWeight != null)
            {
                etWeight.Text = weight.ToString("F1", CultureInfo.InvariantCulture);
                etWeight.SetSelection(etWeight.Text.Length);
            }
        }

        protected override void OnBindDialogView(View view)
        {
            base.OnBindDialogView(view);
            etWeight = view.FindViewById<EditText>(Resource.Id.etWeightPiker);
            // Invariant "F1" shows 70 as "70.0" and 72.46 as "72.5", with the cursor placed at the
            // end.
            etWeight.Text = weight.ToString("F1", CultureInfo.InvariantCulture);
            etWeight.SetSelection(etWeight.Text.Length);
        }

        protected override void OnDialogClosed(bool positiveResult)
        {
            if (positiveResult)
            {
                // Parsing uses the invariant culture, so "72,5" fails and the previous weight is
                // kept, yet that weight is still persisted and listeners notified.
                if (etWeight != null && float.TryParse(etWeight.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out float enteredWeight))
                    weight = enteredWeight;
                PersistFloat(weight);
                NotifyChanged();
            }
        }
        #endregion

        #region Preference lifecycle
        protected override void OnSetInitialValue(bool restorePersistedValue, Java.Lang.Object defaultValue)
        {
            if (restorePersistedValue)
            {
                // With nothing stored yet, the weight starts at 0.
                weight = GetPersistedFloat(0);
            }
            else
            {
                weight = (float)defaultValue;
                PersistFloat(weight);
            }
        }

        protected override Java.Lang.Object OnGetDefaultValue(Android.Content.Res.TypedArray a, int index) => base.OnGetDefaultValue(a, index);

        #endregion
        private class SavedState : BaseSavedState
        {
            public float weight;

            public SavedState(IParcelable superState) : base(superState)
            {
            }

            public SavedState(Parcel source) : base(source)
            {
                // Reads in the same order WriteToParcel writes: base state first, then the float.
                weight = source.ReadFloat();
            }

            public override void WriteToParcel(Parcel dest, [GeneratedEnum] ParcelableWriteFlags flags)
            {
                base.WriteToParcel(dest, flags);
                dest.WriteFloat(this.weight);
            }
        }
    }
}
