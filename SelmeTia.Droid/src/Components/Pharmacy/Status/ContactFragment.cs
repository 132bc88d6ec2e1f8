/*
 * Shows one contact section of an order status as a read-only summary (title, icon, address, other
 * info) or as a form whose fields appear according to the `ContactInfo` flags. `SetSectionData`
 * stores the section and renders it, but stops early when the views are not built yet;
 * `OnCreateView` binds the views and replays it. Tapping the edit link turns on `IsInEditMode` and
 * re-renders. The confirm button runs `SaveInput`, which copies the typed values into the content,
 * shows per-field errors and persists them; the form stays open while the input is invalid. The
 * date-of-birth field opens a spinner date picker when it gains focus, and the dialog callbacks
 * move or clear that focus.
 */
using System;

using Android.OS;
using Android.Support.V4.App;
using Android.Text;
using Android.Views;
using Android.Widget;
using Android.Support.Design.Widget;
using Dramero.SpinnerDatePicker;
using Android.Util;
using Android.Content;
using SelmeTia.ViewModels;
using Android.Graphics;
using Android.Graphics.Drawables;
using SelmeTia.Droid.Helpers;
using SelmeTia.ViewModels.OrderStatus;

namespace SelmeTia.Droid.Components.Pharmacy.Status {
    public class ContactFragment : Android.Support.V4.App.Fragment, Generic.Interface.ISectionFragment<ContactInfo>, DatePickerDialog.IOnDateSetListener, IDialogInterfaceOnCancelListener, IDialogInterfaceOnDismissListener {
        /// <summary>
        /// Shared state for every handler: null until `SetSectionData` is first called. The click
        /// handlers dereference it without a check, so data must be set before the user can tap.
        /// </summary>
        Section<ContactInfo> _sectionData;

        /// <summary>
        /// Root view kept from `OnCreateView` so that `SetSectionData` can hand it to
        /// `ShowEditFields` on later re-renders.
        /// </summary>
        View _view;

        TextView txtTitle, txtAddress, txtOtherInfo, txtEdit, txtGender, txtDeliveryLocations;
        ImageView imgIconTitle;

        View llEditPersonalInfo, llButtons;

        TextInputLayout tilDOB, tilFirstName, tilMiddleName, tilLastName, tilEmail, tilCustomerId, tilBSN, tilStreetName, tilHouseNumber, tilHouseNumberAddition, tilZipCode, tilCity;

        Spinner spGender, spDeliveryType;
        CheckBox cbSendCopy;

        /// <summary>
        /// Takes no arguments; the section content arrives afterwards through `SetSectionData`.
        /// </summary>
        public static ContactFragment NewInstance() {
            return new ContactFragment();
        }

        public override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);

        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
            View view = inflater.Inflate(Resource.Layout.fragment_contact, container, false);
            _view = view;
            txtTitle = view.FindViewById<TextView>(Resource.Id.txtTitle);
            txtAddress = view.FindViewById<TextView>(Resource.Id.txtAddress);
            txtOtherInfo = view.FindViewById<TextView>(Resource.Id.txtOtherInfo);
            txtEdit = view.FindViewById<TextView>(Resource.Id.txtEdit);
            llEditPersonalInfo = view.FindViewById(Resource.Id.llEditPersonalInfo);
            // Entering edit mode goes through `SetSectionData` rather than `ShowEditFields` alone,
            // so the summary texts are hidden as well and the buttons appear.
            txtEdit.Click += (sender, args) => {
                _sectionData.Content.IsInEditMode = true;
                this.SetSectionData(_sectionData);
            };

            tilDOB = view.FindViewById<TextInputLayout>(Resource.Id.tilDOB);
            tilFirstName = view.FindViewById<TextInputLayout>(Resource.Id.tilFirstName);
            tilMiddleName = view.FindViewById<TextInputLayout>(Resource.Id.tilMiddleName);
            tilLastName = view.FindViewById<TextInputLayout>(Resource.Id.tilLastName);
            tilEmail = view.FindViewById<TextInputLayout>(Resource.Id.tilEmail);
            llButtons = view.FindViewById(Resource.Id.llButtons);

            //Pharmacy
            tilCustomerId = view.FindViewById<TextInputLayout>(Resource.Id.tilCustomerId);

            //Delivery
            tilBSN = view.FindViewById<TextInputLayout>(Resource.Id.tilBSN);
            tilStreetName = view.FindViewById<TextInputLayout>(Resource.Id.tilStreetName);
            tilHouseNumber = view.FindViewById<TextInputLayout>(Resource.Id.tilHouseNumber);
            tilHouseNumberAddition = view.FindViewById<TextInputLayout>(Resource.Id.tilHouseNumberAddition);
            tilZipCode = view.FindViewById<TextInputLayout>(Resource.Id.tilZipCode);
            tilCity = view.FindViewById<TextInputLayout>(Resource.Id.tilCity);

            txtGender = view.FindViewById<TextView>(Resource.Id.txtGender);
            spGender = view.FindViewById<Spinner>(Resource.Id.spGender);

            txtDeliveryLocations = view.FindViewById<TextView>(Resource.Id.txtDeliveryLocations);
            spDeliveryType = view.FindViewById<Spinner>(Resource.Id.spDeliveryType);
            cbSendCopy = view.FindViewById<CheckBox>(Resource.Id.cbSendCopy);
            
            imgIconTitle = view.FindViewById<ImageView>(Resource.Id.imgIconTitle);
            BitmapHelpers.FilterColorImageView(Context, imgIconTitle, Resource.Color.industryDarkerPink);

            // `SetSectionData` may have run before the view existed, when it only stored the data
            // and returned on the null `txtTitle`. This replays it now that the views are bound.
            if (_sectionData != null) {
                SetSectionData(_sectionData);
            }
            // Runs after the replayed render, so the address hints set there replace whatever the
            // layout defined.
            InitEditFields(view);

            return view;
        }

        void InitEditFields(View view) {
            // `FocusChange` fires both when focus is gained and when it is lost; only gaining
            // focus opens the picker. Empty or whitespace text starts the picker at today.
            // Otherwise the text must be exactly in dd-MM-yyyy form, because `ParseExact` throws a
            // `FormatException` on anything else.
            tilDOB.EditText.FocusChange += (sender, e) => {
                if (tilDOB.EditText.HasFocus) {
                    string dateString = tilDOB.EditText.Text;
                    DateTime date = dateString.IsNullOrWhiteSpace() ? DateTime.Now : DateTime.ParseExact(dateString, "dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture);

                    // `DefaultDate` takes a zero-based month. For example, "05-03-1990" parses to
                    // `Month` 3, so 2 is passed; `OnDateSet` adds the 1 back.
                    DatePickerDialog dialog = new SpinnerDatePickerDialogBuilder()
                        .Context(this.Context)
                        .Callback(this)
                        .SpinnerTheme(Resource.Style.DialogTheme)
                        .DefaultDate(date.Year, date.Month - 1, date.Day)
                        .Build();
                    // Both listeners point at this fragment so that `OnCancel`/`OnDismiss` clear
                    // the focus. Without that, the field keeps focus and the next tap raises no
                    // focus change.
                    dialog.SetOnCancelListener(this);
                    dialog.SetOnDismissListener(this);
                    dialog.Show();
                }
            };

            // Every address hint is followed by the Required text, except the house number
            // addition, which stays optional.
            tilStreetName.Hint = Activity.GetString(Resource.String.deliverylocation_streetname) + " " + Activity.GetString(Resource.String.Required);
            tilHouseNumber.Hint = Activity.GetString(Resource.String.deliverylocation_housenumber) + " " + Activity.GetString(Resource.String.Required);
            tilHouseNumberAddition.Hint = Activity.GetString(Resource.String.deliverylocation_housenumberaddition);
            tilZipCode.Hint = Activity.GetString(Resource.String.deliverylocation_zipcode) + " " + Activity.GetString(Resource.String.Required);
            tilCity.Hint = Activity.GetString(Resource.String.deliverylocation_city) + " " + Activity.GetString(Resource.String.Required);

            Button btnSave = view.FindViewById<Button>(Resource.Id.btnSave);
            // Leaves edit mode without calling `SaveInput`, so typed values are not copied into
            // the content. The re-render then reloads the address and BSN fields from the
            // unchanged content.
            btnSave.Click += (a,b) => { 
                _sectionData.Content.IsInEditMode = false;
                SetSectionData(_sectionData);
            };
            Button btnOkay = view.FindViewById<Button>(Resource.Id.btnConfirmChange);
            // `SaveInput` decides the new edit mode from validation, so the re-render either
            // closes the form or keeps it open with the error messages it just set.
            btnOkay.Click += (a, b) => {
                SaveInput();
                this.SetSectionData(_sectionData);
            };
        }
        /// <summary>
        /// Each field group is shown only when its `Editable*` flag is set. Name, email and
        /// date-of-birth texts are loaded only when editable, while the BSN, address and copy
        /// checkbox are filled from the content even when hidden. The button row is visible only in
        /// edit mode; the edit link only when the section is editable and not already in edit mode.
        /// </summary>
        void ShowEditFields(View view) {
            if (_sectionData == null) {
                return;
            }

            ContactInfo content = _sectionData.Content;

            llButtons.Visibility = content.IsInEditMode ? ViewStates.Visible : ViewStates.Gone;//Edit
            ViewStates editButtonVisibility = (content.ShowEditable && !content.IsInEditMode) ? ViewStates.Visible : ViewStates.Gone;//No Edit
            txtEdit.Visibility = editButtonVisibility;

            tilFirstName.Visibility = content.EditableName ? ViewStates.Visible : ViewStates.Gone;
            tilMiddleName.Visibility = content.EditableName ? ViewStates.Visible : ViewStates.Gone;
            tilLastName.Visibility = content.EditableName ? ViewStates.Visible : ViewStates.Gone;
            if (content.EditableName) {
                tilFirstName.Hint = Activity.GetString(Resource.String.FirstName) + " " + Activity.GetString(Resource.String.Required);
                tilLastName.Hint = Activity.GetString(Resource.String.LastName) + " " + Activity.GetString(Resource.String.Required);

                tilFirstName.EditText.Text = content.FirstName;
                tilMiddleName.EditText.Text = content.MiddleName;
                tilLastName.EditText.Text = content.LastName;
            }

            tilEmail.Visibility = content.EditableEmail ? ViewStates.Visible : ViewStates.Gone;
            if (content.EditableEmail) {
                tilEmail.Hint = Activity.GetString(Resource.String.EmailAddress) + " " + Activity.GetString(Resource.String.Required);
                tilEmail.EditText.Text = content.Email;
            }

            tilDOB.Visibility = content.EditableDateOfBirth ? ViewStates.Visible : ViewStates.Gone;
            if (content.EditableDateOfBirth) {
                tilDOB.Hint = Activity.GetString(Resource.String.DateofBirth) + " " + Activity.GetString(Resource.String.Required);
                tilDOB.EditText.Text = content.Birthdate;
            }

            tilCustomerId.Visibility = content.EditableCustomerId ? ViewStates.Visible : ViewStates.Gone;

            txtGender.Visibility = content.EditableGender ? ViewStates.Visible : ViewStates.Gone;
            spGender.Visibility = content.EditableGender ? ViewStates.Visible : ViewStates.Gone;
            if (content.EditableGender) {
                // A new adapter is built on every render, so the spinner is repopulated each time
                // the section is shown.
                ArrayAdapter adapter = new ArrayAdapter(Activity, Android.Resource.Layout.SimpleSpinnerItem, new[] { AppResources.PatientMale, AppResources.PatientFemale });
                adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                spGender.Adapter = adapter;
                // Null or "Male" selects index 0, and any other string selects 1. `SaveInput` maps
                // 0 back to "Male" and anything else to "Female", so a null gender becomes "Male"
                // once an editable form is confirmed.
                spGender.SetSelection((content.Gender != null && content.Gender != "Male") ? 1 : 0);
            }

            tilBSN.Visibility = content.EditableBSN ? ViewStates.Visible : ViewStates.Gone;
            if (content.EditableBSN) {
                tilBSN.Hint = Activity.GetString(Resource.String.deliverylocation_bsn);
                if (content.RequiredBSN)
                    tilBSN.Hint = tilBSN.Hint + " " + Activity.GetString(Resource.String.Required);
            }
            tilBSN.EditText.Text = content.BSN;
            
            tilStreetName.Visibility = content.EditableAddress ? ViewStates.Visible : ViewStates.Gone;
            tilStreetName.EditText.Text = content.StreetName;

            tilHouseNumber.Visibility = content.EditableAddress ? ViewStates.Visible : ViewStates.Gone;
            tilHouseNumber.EditText.Text = content.HouseNumber?.ToString();

            tilHouseNumberAddition.Visibility = content.EditableAddress ? ViewStates.Visible : ViewStates.Gone;
            tilHouseNumberAddition.EditText.Text = content.HouseNumberAddition;

            tilZipCode.Visibility = content.EditableAddress ? ViewStates.Visible : ViewStates.Gone;
            tilZipCode.EditText.Text = content.ZipCode;

            tilCity.Visibility = content.EditableAddress ? ViewStates.Visible : ViewStates.Gone;
            tilCity.EditText.Text = content.CityName;

            cbSendCopy.Visibility = content.EditableEmailCopy ? ViewStates.Visible : ViewStates.Gone;
            cbSendCopy.Checked = content.SendCopy;

            txtDeliveryLocations.Visibility = content.EditableDeliveryMethod ? ViewStates.Visible : ViewStates.Gone;
            spDeliveryType.Visibility = content.EditableDeliveryMethod ? ViewStates.Visible : ViewStates.Gone;
            if (content.EditableDeliveryMethod) {
                //Fill
                ArrayAdapter adapter = new ArrayAdapter(Activity, Android.Resource.Layout.SimpleSpinnerItem, content.DeliveryMethods);
                adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                spDeliveryType.Adapter = adapter;
                // The enum value is used directly as the spinner position, and `SaveInput` casts
                // the position back. The entries in `DeliveryMethods` are therefore read as being
                // in enum order, e.g. value 2 selects the third item.
                spDeliveryType.SetSelection((int)content.DeliveryMethod);
            }
        }

        /// <summary>
        /// Does nothing outside edit mode. For each field, it takes the typed text only when the
        /// field is editable and otherwise keeps the stored value. It then shows the content's
        /// matching error property, read right after the assignment, on that field.
        /// </summary>
        public void SaveInput() {
            if (!_sectionData.Content.IsInEditMode) {
                return;
            }

            ContactInfo content = _sectionData.Content;

            content.FirstName = content.EditableName ? tilFirstName.EditText.Text : content.FirstName;
            tilFirstName.EditText.Error = content.FirstNameError;

            content.MiddleName = content.EditableName ? tilMiddleName.EditText.Text : content.MiddleName;
            tilMiddleName.EditText.Error = content.MiddleNameError;

            content.LastName = content.EditableName ? tilLastName.EditText.Text : content.LastName;
            tilLastName.EditText.Error = content.LastNameError;

            content.Email = content.EditableEmail ? tilEmail.EditText.Text : content.Email;
            tilEmail.EditText.Error = content.EmailError;

            content.Birthdate = content.EditableDateOfBirth ? tilDOB.EditText.Text : content.Birthdate;
            tilDOB.EditText.Error = content.BirthDateError;

            //Custom Order:
            content.PatientNumber = content.EditableCustomerId ? tilCustomerId.EditText.Text : content.PatientNumber;
            tilCustomerId.EditText.Error = content.PatientNumberError;

            //Address
            content.StreetName = content.EditableAddress ? tilStreetName.EditText.Text : content.StreetName;
            tilStreetName.EditText.Error = content.StreetNameError;

            // The parse runs regardless of `EditableAddress`, but its result is used only when the
            // address is editable. For example, "12" gives 12, while "12a" or an empty field
            // stores null rather than a number.
            bool success = int.TryParse(tilHouseNumber.EditText.Text, out int housenumber);
            content.HouseNumber = content.EditableAddress ? (success ? housenumber : (int?)null) : content.HouseNumber;
            tilHouseNumber.EditText.Error = content.HouseNumberError;
            
            content.HouseNumberAddition = content.EditableAddress ? tilHouseNumberAddition.EditText.Text : content.HouseNumberAddition;
            tilHouseNumberAddition.EditText.Error = content.HouseNumberAdditionError;

            content.ZipCode = content.EditableAddress ? tilZipCode.EditText.Text : content.ZipCode;
            tilZipCode.EditText.Error = content.ZipCodeError;
            
            content.CityName = content.EditableAddress ? tilCity.EditText.Text : content.CityName;
            tilCity.EditText.Error = content.CityNameError;

            content.BSN = content.EditableBSN ? tilBSN.EditText.Text : content.BSN;
            tilBSN.EditText.Error = content.BSNError;

            // Nested conditional: the outer test is `EditableGender`, and the inner one maps
            // position 0 to "Male" and any other position to "Female".
            content.Gender = content.EditableGender ? spGender.SelectedItemPosition == 0 ? "Male" : "Female" : content.Gender;
            // Copied without checking `EditableEmailCopy`. The hidden checkbox still holds the
            // value loaded by `ShowEditFields`, so it only changes if the user toggled a visible
            // box.
            content.SendCopy = cbSendCopy.Checked;
            content.DeliveryMethod = content.EditableDeliveryMethod ? (Models.Helpers.OrderDeliveryMethod)spDeliveryType.SelectedItemPosition : content.DeliveryMethod;

            // Persists the shared personal info before validation, so invalid values are saved
            // too.
            Models.UserDB.PersonalInfo.PersonalInfo.Instance.Save();

            // The form stays open exactly when `HasValidInput` reports invalid input, keeping the
            // per-field errors set above visible.
            _sectionData.Content.IsInEditMode = !_sectionData.Content.HasValidInput();
        }

        /// <summary>
        /// The data is always stored first; rendering stops when the views are not inflated yet
        /// (`txtTitle` null), and `OnCreateView` completes it later.
        /// </summary>
        public void SetSectionData(Section<ContactInfo> sectionData) {
            _sectionData = sectionData;

            if (txtTitle == null) {
                return;
            }

            txtTitle.Text = sectionData.Content.Title;

            string addressInfo = sectionData.Content.AddressInfo;
            // The summary lines are hidden in edit mode, since the form shows the same data, and
            // when their text is null or empty.
            txtAddress.Visibility = (sectionData.Content.IsInEditMode || addressInfo.IsNullOrEmpty()) ? ViewStates.Gone : ViewStates.Visible;
            txtAddress.Text = addressInfo;

            string otherInfo = sectionData.Content.OtherInfo;
            txtOtherInfo.Visibility = (sectionData.Content.IsInEditMode || otherInfo.IsNullOrEmpty()) ? ViewStates.Gone : ViewStates.Visible;
            txtOtherInfo.Text = otherInfo;

            // Setting a new image resource loses the earlier tint, so the color filter is applied
            // again.
            imgIconTitle.SetImageResource(BitmapHelpers.GetResourceDrawable(Context, sectionData.Content.Icon));
            BitmapHelpers.FilterColorImageView(Context, imgIconTitle, Resource.Color.industryDarkerPink);

            this.ShowEditFields(_view);
        }

        public void OnDateSet(Dramero.SpinnerDatePicker.DatePicker view, int year, int monthOfYear, int dayOfMonth) {
            // The picker reports a zero-based month: year 1990, month 2, day 5 becomes
            // "05-03-1990", the same format the focus handler parses.
            tilDOB.EditText.Text = (new DateTime(year, monthOfYear + 1, dayOfMonth)).ToString("dd-MM-yyyy");
            tilEmail.EditText.RequestFocus(); //Otherwise date field is requested again (because it was the last focus)
        }

        public void OnCancel(IDialogInterface dialog) {
            tilDOB.EditText.ClearFocus(); //Otherwise clicking on the datefield does not open the dialog
        }
        /// <summary>
        /// Also reached after a date is picked or the dialog is cancelled, so focus is cleared on
        /// every way the dialog closes.
        /// </summary>
        public void OnDismiss(IDialogInterface dialog) {
            tilDOB.EditText.ClearFocus();
        }
    }
}
