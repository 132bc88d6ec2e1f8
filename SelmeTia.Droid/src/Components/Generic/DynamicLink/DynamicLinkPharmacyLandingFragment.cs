/*
 * Shows one input field for a pharmacy configuration option reached through a dynamic link, checks
 * what the user types, and then either saves it or closes the hosting activity. The view model
 * supplies the field's hint, the option and service ids that pick the keyboard type and error
 * text, and the validity check. Skip ends the host activity with a canceled result. A valid save
 * stores the text on the model. For any service other than "autopharma" it then starts a
 * background task that saves the model, completes the configuration, writes the value to the
 * "MyApp" preferences and finishes the activity with an OK result.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Content;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Text;
using Android.Widget;
using SelmeTia.ViewModels.DynamicLink;
using SelmeTia.Droid.Components.Generic.Activities;

namespace SelmeTia.Droid.Components.Generic.DynamicLink {
    public class DynamicLinkPharmacyLandingFragment : Android.Support.V4.App.Fragment {

        private DynamicLinkConfigurationOptionViewModel _model;
        private EditText etInputField;

        private DynamicLinkPharmacyLandingFragment(){}

        private DynamicLinkPharmacyLandingFragment(DynamicLinkConfigurationOptionViewModel model) {
            _model = model;
        }

        public static DynamicLinkPharmacyLandingFragment NewInstance(DynamicLinkConfigurationOptionViewModel model) {
            return new DynamicLinkPharmacyLandingFragment(model);
        }

        public override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);
            // Retaining the instance keeps this fragment object, and so the _model passed through
            // the constructor, across configuration changes while the view is rebuilt.
            RetainInstance = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
            View view = inflater.Inflate(Resource.Layout.dynamic_link_pharmacy_landing_fragment, container, false);

            TextInputLayout textInputLayout = view.FindViewById<TextInputLayout>(Resource.Id.dynamic_link_pharmacy_landing_fragment_textInputLayout);
            etInputField = textInputLayout.EditText;
            textInputLayout.Hint = _model.ConfigurationOptionTitle;
            // Only the exact id "phonenumber" gets the phone input class; every other option id,
            // including a differently cased one, gets the plain number class.
            if (_model.PharmacyConfigurationOptionId.Equals("phonenumber")) {
                etInputField.InputType = InputTypes.ClassPhone;
            } else {
                etInputField.InputType = InputTypes.ClassNumber;
            }

            Button saveButton = view.FindViewById<Button>(Resource.Id.dynamic_link_pharmacy_landing_fragment_saveButton);
            // Removing before adding leaves at most one OnSaveClick subscription on this button
            // even if this code runs again for it.
            saveButton.Click -= OnSaveClick;
            saveButton.Click += OnSaveClick;

            Button skipButton = view.FindViewById<Button>(Resource.Id.dynamic_link_pharmacy_landing_fragment_skipButton);
            skipButton.Click -= OnSkipClick;
            skipButton.Click += OnSkipClick;

            return view;
        }

        void OnSkipClick(object sender, EventArgs args) {
            FinishWithResult(Result.Canceled);
        }

        void OnSaveClick(object sender, EventArgs args) {
            // Invalid input shows a service-specific error on the field, moves focus back to it,
            // and stops before anything is stored.
            if (!_model.CheckValueValidity(etInputField.Text)) {
                if (_model.PharmacyServiceId.Equals("autopharma")) {
                    etInputField.SetError(Activity.GetString(Resource.String.dynamic_link_pharmacy_landing_fragment_validation_error_placeholder_autopharma), null);
                } else {
                    etInputField.SetError(Activity.GetString(Resource.String.mirorix_no_placeholder), null);
                }

                etInputField.RequestFocus();
                return;
            }

            _model.ConfigurationOptionValue = etInputField.Text;
            // For "autopharma" the value only lands on the model; no save starts and the activity
            // stays open.
            if (!_model.PharmacyServiceId.Equals("autopharma")) {
                StartPatientNumberSave(_model.ConfigurationOptionValue);
            }
        }

        /// <summary>
        /// The host must be a DynamicLinkLandingActivity; with any other host the as-cast yields
        /// null and the call throws.
        /// </summary>
        void FinishWithResult(Result result) {
            (Activity as DynamicLinkLandingActivity).FinishWithResult(result);
        }

        void StartPatientNumberSave(string patientNumber) {
            // Runs off the UI thread. Save finishes before CompleteConfiguration starts. The
            // callback persists the number under "naw_customerid", resolves the completion source
            // with true and finishes with OK. When CompleteConfiguration itself returns true, OK
            // is also passed from here.
            Task.Run(async () => {
                await _model.Save();
                if (await _model.CompleteConfiguration(
                (completionSource) => {
                    global::Android.App.Application.Context.GetSharedPreferences("MyApp", FileCreationMode.Private).Edit().PutString("naw_customerid", patientNumber).Commit();
                    completionSource.SetResult(true);
                    FinishWithResult(Result.Ok);
                })) {
                    FinishWithResult(Result.Ok);
                }
            });

        }

    }
}
