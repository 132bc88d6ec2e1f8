/*
 * Collects a customer's personal details for a pharmacy order: name, date of birth and email, plus
 * a customer id, BSN, address, gender and delivery choice depending on the NawFragmentType.
 * Instantiate stores the type and the email-copy flag in Arguments, and OnCreate reads them back,
 * so they also hold when the framework recreates the fragment through the parameterless
 * constructor. OnCreateView hides fields the type does not ask for, marks required hints and then
 * calls FillNawData to prefill from the shared PersonalInfo singleton and the "MyApp" shared
 * preferences. ValidateInput marks invalid fields, and for Ezorg it adds BSN and address checks.
 * The date field opens a spinner date picker whose callbacks write the chosen date back.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using SelmeTia.Api;
using SelmeTia.Droid.Helpers;
using SelmeTia.Models;
using SelmeTia.Models.UserDB.PersonalInfo;
using System;
using System.Collections.Generic;
using System.Globalization;
using Dramero.SpinnerDatePicker;
using static Dramero.SpinnerDatePicker.DatePickerDialog;
using Fragment = Android.Support.V4.App.Fragment;

namespace SelmeTia.Droid.Components.Pharmacy.Order
{
    public class NawFragment : Fragment, IOnDateSetListener
    {
        #region Visual elements
        private EditText etFirstName;
        private EditText etMiddleName;
        private EditText etLastName;
        private EditText etCustomerId;
        private EditText etBSN;
        private EditText etDOB;
        private EditText etEmail;
        private EditText etStreetName;
        private EditText etHouseNumber;
        private EditText etHouseNumberAddition;
        private EditText etZipCode;
        private EditText etCity;
        private LinearLayout llHouseNumber;
        private CheckBox cbSendCopy;
        private Spinner spGender;
        private Spinner spDeliveryType;
        #endregion
        #region Private variables
        /// <summary>
        /// Holds the BSN text captured by ValidateInput. FillNawData writes it back into the field,
        /// so an entry survives a rebuilt view for as long as this instance lives.
        /// </summary>
        private String _bsn;
        /// <summary>
        /// Position matters here: the CustomerDeliveryType setter selects index 0 for Pharmacy, 1
        /// for Home and 2 for anything else, matching this array's order in the delivery spinner.
        /// </summary>
        private readonly string[] DeliveryMethods = new string[] { PharmacyResources.Pharmacy, PharmacyResources.Home, PharmacyResources.RetirementHome };

        private const string KEY_EMAIL_COPY = "allow_email";
        private const string KEY_FRAGMENT_TYPE = "fragment_type";
        private bool _AllowEmailCopy;

        /// <summary>
        /// Stays at the enum's default value when neither the private constructor nor Arguments
        /// supplied a type.
        /// </summary>
        private NawFragmentType _fragmentType;

        private Type _originActivityType;
        private Activity _originActivity;
        private Api.Pharmacy _pharmacy;
        #endregion
        #region Getters and setters
        /// <summary>
        /// DateTime.MinValue means no birth date is known. FillNawData sets it from PersonalInfo
        /// and OnDateSet sets it from the picker.
        /// </summary>
        public DateTime DateOfBirth;
        #endregion

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Defaults to true when the key is absent, so a fragment made without Instantiate
            // still offers the copy checkbox.
            _AllowEmailCopy = Arguments.GetBoolean(KEY_EMAIL_COPY, true);

            // The type is only overwritten when present, so the value from the private constructor
            // or the enum default otherwise remains.
            if (Arguments.ContainsKey(KEY_FRAGMENT_TYPE))
                _fragmentType = (NawFragmentType)Arguments.GetInt(KEY_FRAGMENT_TYPE);
        }

        #region Customizable behaviour based upon fragment type
        /// <summary>
        /// Only Eigen and Ezorg ask for a customer id. Ezorg is the only type that asks for and
        /// requires BSN, address, gender and delivery.
        /// </summary>
        bool _AskCustomerId => _fragmentType == NawFragmentType.Eigen || _fragmentType == NawFragmentType.Ezorg;
        bool _AskBSN => _fragmentType == NawFragmentType.Ezorg;
        bool _RequireBSN => _fragmentType == NawFragmentType.Ezorg;
        bool _AskAddress => _fragmentType == NawFragmentType.Ezorg;
        bool _AskGender => _fragmentType == NawFragmentType.Ezorg;
        bool _AskDelivery => _fragmentType == NawFragmentType.Ezorg;
        #endregion

        /// <summary>
        /// Shared singleton: reads prefill the form, and OnDateSet writes the picked birth date
        /// straight into it.
        /// </summary>
        PersonalInfo PersonalInfo = PersonalInfo.Instance;

        /// <summary>
        /// Used only by Instantiate. The origin activity and pharmacy exist only in these fields
        /// and are not in Arguments, so a recreated instance does not have them.
        /// </summary>
        private NawFragment(Activity originActivity, Api.Pharmacy pharmacy, NawFragmentType fragmentType)
        {
            this._fragmentType = fragmentType;
            this._originActivity = originActivity;
            this._pharmacy = pharmacy;
        }

        /// <summary>
        /// Required by the framework to recreate the fragment; the type and copy flag then come
        /// from Arguments in OnCreate.
        /// </summary>
        public NawFragment()
        {
        }

        public static NawFragment Instantiate(Activity originActivity, Api.Pharmacy pharmacy, NawFragmentType fragmentType, bool allowEmailCopy = true)
        {
            // Arguments is assigned in the initializer so the two Put calls below have a bundle to
            // write into.
            NawFragment instance = new NawFragment(originActivity, pharmacy, fragmentType) { Arguments = new Bundle() };
            instance.Arguments.PutBoolean(KEY_EMAIL_COPY, allowEmailCopy);
            instance.Arguments.PutInt(KEY_FRAGMENT_TYPE, (int)fragmentType);
            return instance;
        }

        /// <summary>
        /// The steps run in a fixed order: views are resolved, hints and visibility are set from
        /// the type flags, the spinners get their adapters, and only then does FillNawData run.
        /// FillNawData uses property setters that need the views and adapters in place.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View v = inflater.Inflate(Resource.Layout.bestelling_naw, container, false);

            TextInputLayout tilFirstName = v.FindViewById<TextInputLayout>(Resource.Id.naw_first_name);
            TextInputLayout tilLastName = v.FindViewById<TextInputLayout>(Resource.Id.naw_last_name);
            TextInputLayout tilBSN = v.FindViewById<TextInputLayout>(Resource.Id.naw_bsn);
            TextInputLayout tilDOB = v.FindViewById<TextInputLayout>(Resource.Id.naw_dob);
            TextInputLayout tilEmail = v.FindViewById<TextInputLayout>(Resource.Id.naw_email);
            TextInputLayout tilStreetName = v.FindViewById<TextInputLayout>(Resource.Id.naw_streetname);
            TextInputLayout tilHouseNumber = v.FindViewById<TextInputLayout>(Resource.Id.naw_houseno);
            TextInputLayout tilHouseNumberAddition = v.FindViewById<TextInputLayout>(Resource.Id.naw_houseno_addition);
            TextInputLayout tilZipCode = v.FindViewById<TextInputLayout>(Resource.Id.naw_zipcode);
            TextInputLayout tilCity = v.FindViewById<TextInputLayout>(Resource.Id.naw_city);

            // Most edit texts are reached through their TextInputLayout; the middle name and
            // customer id fields are looked up directly.
            etFirstName = tilFirstName.EditText;
            etMiddleName = v.FindViewById<EditText>(Resource.Id.etMiddleName);
            etLastName = tilLastName.EditText;
            etBSN = tilBSN.EditText;
            etDOB = tilDOB.EditText;
            etCustomerId = v.FindViewById<EditText>(Resource.Id.naw_customerid);
            etEmail = tilEmail.EditText;
            etStreetName = tilStreetName.EditText;
            etHouseNumber = tilHouseNumber.EditText;
            etHouseNumberAddition = tilHouseNumberAddition.EditText;
            etZipCode = tilZipCode.EditText;
            etCity = tilCity.EditText;
            cbSendCopy = v.FindViewById<CheckBox>(Resource.Id.cbSendCopy);

            // The checkbox is unchecked before it is hidden so that SendCopy reads false at that
            // point.
            if (!_AllowEmailCopy)
            {
                cbSendCopy.Checked = false;
                cbSendCopy.Visibility = ViewStates.Gone;
            }

            spGender = v.FindViewById<Spinner>(Resource.Id.naw_gender);
            spDeliveryType = v.FindViewById<Spinner>(Resource.Id.naw_delivery);

            // Required fields get the localized required suffix on their hint. BSN gets the suffix
            // only when _RequireBSN holds, that is for Ezorg.
            tilFirstName.Hint = Activity.GetString(Resource.String.pharmacy_naw_firstname) + " " + Activity.GetString(Resource.String.required);
            tilLastName.Hint = Activity.GetString(Resource.String.pharmacy_naw_lastname) + " " + Activity.GetString(Resource.String.required);
            tilDOB.Hint = Activity.GetString(Resource.String.pharmacy_naw_dob) + " " + Activity.GetString(Resource.String.required);
            tilBSN.Hint = Activity.GetString(Resource.String.pharmacy_naw_bsn);

            if (_RequireBSN)
            {
                tilBSN.Hint += " " + Activity.GetString(Resource.String.required);
            }

            tilEmail.Hint = Activity.GetString(Resource.String.pharmacy_naw_email) + " " + Activity.GetString(Resource.String.required);

            // A hidden BSN field is also emptied, so CustomerBSN reads an empty string for types
            // that do not ask for it.
            if (!_AskBSN)
            {
                etBSN.Text = "";
                tilBSN.Visibility = ViewStates.Gone;
                etBSN.Visibility = ViewStates.Gone;
            }

            if (!_AskCustomerId)
            {
                etCustomerId.Text = "";
                etCustomerId.Visibility = ViewStates.Gone;
            }

            // Hide address entry
            tilStreetName.Hint = Activity.GetString(Resource.String.street_name) + " " + Activity.GetString(Resource.String.required);
            tilHouseNumber.Hint = Activity.GetString(Resource.String.house_number) + " " + Activity.GetString(Resource.String.required);
            tilHouseNumberAddition.Hint = Activity.GetString(Resource.String.house_number_addition);
            tilZipCode.Hint = Activity.GetString(Resource.String.pharmacy_naw_zipcode) + " " + Activity.GetString(Resource.String.required);
            tilCity.Hint = Activity.GetString(Resource.String.pharmacy_naw_city) + " " + Activity.GetString(Resource.String.required);

            llHouseNumber = v.FindViewById<LinearLayout>(Resource.Id.naw_layout_houseno);
            // The address views are visible only for Ezorg; house number and its addition share
            // one row layout, which is toggled as a whole.
            llHouseNumber.Visibility = _AskAddress ? ViewStates.Visible : ViewStates.Gone;
            etZipCode.Visibility = _AskAddress ? ViewStates.Visible : ViewStates.Gone;
            etCity.Visibility = _AskAddress ? ViewStates.Visible : ViewStates.Gone;
            etStreetName.Visibility = _AskAddress ? ViewStates.Visible : ViewStates.Gone;

            // Populate and show/hide gender entry
            if (_AskGender)
            {
                // Male sits at position 0 and female at 1; the CustomerGender getter compares
                // against the male label and the setter selects these indexes.
                ArrayAdapter genderAdapter = new ArrayAdapter(Activity, Android.Resource.Layout.SimpleSpinnerItem, new String[] { AppResources.PatientMale, AppResources.PatientFemale });
                genderAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                spGender.Adapter = genderAdapter;
            }
            else
            {
                // Both the label and the spinner are hidden. The spinner then has no adapter, and
                // the CustomerGender getter reads PersonalInfo instead.
                v.FindViewById(Resource.Id.tvGender).Visibility = ViewStates.Gone;
                v.FindViewById<Spinner>(Resource.Id.naw_gender).Visibility = ViewStates.Gone;
            }

            // Populate and show/hide delivery type entry
            if (_AskDelivery)
            {
                // The spinner lists DeliveryMethods in array order, which the CustomerDeliveryType
                // setter's indexes rely on.
                ArrayAdapter deliveryAdapter = new ArrayAdapter(Activity, Android.Resource.Layout.SimpleSpinnerItem, DeliveryMethods);
                deliveryAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                spDeliveryType.Adapter = deliveryAdapter;
            }
            else
            {
                v.FindViewById(Resource.Id.tvDeliverySelection).Visibility = ViewStates.Gone;
                v.FindViewById<Spinner>(Resource.Id.naw_delivery).Visibility = ViewStates.Gone;
            }

            FillNawData();

            return v;
        }

        public override void OnResume()
        {
            base.OnResume();
        }

        /// <summary>
        /// Prefills the form. Names, birth date, address and gender come from PersonalInfo;
        /// customer id, email, copy choice and delivery type come from the private "MyApp" shared
        /// preferences. Because the text setters skip null, a missing value leaves the field's
        /// current text as it is.
        /// </summary>
        public void FillNawData()
        {
            var preferences = Android.App.Application.Context.GetSharedPreferences("MyApp", FileCreationMode.Private);

            FirstName = PersonalInfo.FirstName;
            MiddleName = PersonalInfo.MiddleName;
            LastName = PersonalInfo.LastName;

            CustomerId = preferences.GetString("naw_customerid", "");
            DateOfBirth = PersonalInfo.BirthDate;
            StreetName = PersonalInfo.Street;
            // A null house number stays null through the ?. operator, and the setter then leaves
            // the field unchanged.
            HouseNumber = PersonalInfo.HouseNumber?.ToString();
            HouseNumberAddition = PersonalInfo.HouseNumberAddition;
            City = PersonalInfo.City;
            ZipCode = PersonalInfo.Zipcode;

            // MinValue marks an unknown date, so the field stays empty instead of showing
            // 01-01-0001.
            if (DateOfBirth != DateTime.MinValue)
            {
                // Uses the same dd-MM-yyyy pattern that ValidateInput parses and OnDateSet writes.
                CustomerDOB = DateOfBirth.ToString("dd-MM-yyyy");
            }

            CustomerEmail = preferences.GetString("naw_email", "");
            SendCopy = preferences.GetBoolean("send_copy", true);
            CustomerGender = PersonalInfo.Gender;
            // A null default makes the setter return at once, keeping the spinner's first item
            // selected.
            CustomerDeliveryType = preferences.GetString("naw_delivery_type", null);

            etBSN.Text = _bsn;

            // The date field opens the picker when it gains focus. Both picker callbacks move
            // focus to the email field, so focusing the date field again reopens the picker.
            etDOB.FocusChange += (sender, e) =>
            {
                if (etDOB.HasFocus)
                {
                    DateTime calendarDefaultDate = DateOfBirth;
                    // With no known birth date the picker starts at today's date.
                    if (DateOfBirth == DateTime.MinValue)
                        calendarDefaultDate = DateTime.Now;

                    // The DefaultDate month is zero-based: March (Month 3) is passed as 2, and
                    // OnDateSet adds the 1 back.
                    new SpinnerDatePickerDialogBuilder()
                        .Context(Context)
                        .Callback(this)
                        .SpinnerTheme(Resource.Style.NumberPickerStyle)
                        .DefaultDate(calendarDefaultDate.Year, calendarDefaultDate.Month - 1, calendarDefaultDate.Day)
                        .Build()
                            .Show();
                }
            };
        }

        public NawFragmentType GetFragmentType()
        {
            return this._fragmentType;
        }

        /// <summary>
        /// Every failing field gets an error, but focus is requested only for the first failure,
        /// while valid is still true. Without a host activity the result is false without any
        /// checks. The BSN text is saved into _bsn before the Ezorg checks run.
        /// </summary>
        public bool ValidateInput()
        {
            bool valid = true;

            if (Activity != null)
            {
                if (etFirstName.Text.Trim().Length == 0)
                {
                    etFirstName.SetError(Activity.GetString(Resource.String.pharmacy_empty_warning), null);

                    if (valid)
                    {
                        etFirstName.RequestFocus();
                        valid = false;
                    }
                }

                if (etLastName.Text.Trim().Length == 0)
                {
                    etLastName.SetError(Activity.GetString(Resource.String.pharmacy_empty_warning), null);

                    if (valid)
                    {
                        etLastName.RequestFocus();
                        valid = false;
                    }
                }

                DateTime parseResult;

                // The text must parse exactly as dd-MM-yyyy with the invariant culture. For
                // example, 05-03-1980 passes, while 1980-03-05 and 31-02-1980 fail.
                if (etDOB.Text.Trim().Length == 0 || !DateTime.TryParseExact(etDOB.Text, "dd-MM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out parseResult))
                {
                    etDOB.SetError(Activity.GetString(Resource.String.birthdate_required), null);

                    if (valid)
                    {
                        etDOB.RequestFocus();
                        valid = false;
                    }
                }

                // Reads the trimmed text through CustomerEmail, so surrounding spaces do not make
                // an address invalid.
                if (CustomerEmail.Length == 0 || !Statics.IsValidEmail(CustomerEmail))
                {
                    etEmail.SetError(Activity.GetString(Resource.String.empty_email), null);

                    if (valid)
                    {
                        etEmail.RequestFocus();
                        valid = false;
                    }
                }
            }
            else
            {
                valid = false;
            }

            _bsn = etBSN.Text;
            // The current result is passed in so the Ezorg checks only take focus when no earlier
            // field failed. The &= keeps any earlier failure even though non-Ezorg types return
            // true.
            valid &= ValidateEZorgFields(valid);
            return valid;
        }

        /// <summary>
        /// Returns true for every non-Ezorg type. For Ezorg it checks BSN, zip code, street, house
        /// number and city in that order, focusing the first empty one only if the incoming valid
        /// is true. Without a host activity it returns the incoming value unchanged.
        /// </summary>
        private bool ValidateEZorgFields(bool valid)
        {
            if (this._fragmentType != NawFragmentType.Ezorg)
            {
                return true;
            }

            if (Activity != null)
            {
                if (etBSN.Text.Trim().Length == 0)
                {
                    etBSN.SetError(Activity.GetString(Resource.String.pharmacy_empty_warning), null);

                    if (valid)
                    {
                        etBSN.RequestFocus();
                        valid = false;
                    }
                }

                if (etZipCode.Text.Trim().Length == 0)
                {
                    etZipCode.SetError(Activity.GetString(Resource.String.pharmacy_empty_warning), null);

                    if (valid)
                    {
                        etZipCode.RequestFocus();
                        valid = false;
                    }
                }

                if (etStreetName.Text.Trim().Length == 0)
                {
                    etStreetName.SetError(Activity.GetString(Resource.String.pharmacy_empty_warning), null);

                    if (valid)
                    {
                        etStreetName.RequestFocus();
                        valid = false;
                    }
                }

                if (etHouseNumber.Text.Trim().Length == 0)
                {
                    etHouseNumber.SetError(Activity.GetString(Resource.String.pharmacy_empty_warning), null);

                    if (valid)
                    {
                        etHouseNumber.RequestFocus();
                        valid = false;
                    }
                }

                if (etCity.Text.Trim().Length == 0)
                {
                    etCity.SetError(Activity.GetString(Resource.String.pharmacy_empty_warning), null);

                    if (valid)
                    {
                        etCity.RequestFocus();
                        valid = false;
                    }
                }
            }

            return valid;
        }

        public void UpdateListPharmacies(List<Api.Pharmacy> pharmacies)
        {
        }

        #region Getters and setters
        #region Text input fields
        /// <summary>
        /// Each getter returns the trimmed field text. Each setter ignores null, so a missing
        /// stored value never wipes text that is already there.
        /// </summary>
        public string FirstName
        {
            get { return etFirstName.Text.Trim(); }
            set
            {
                if (value != null)
                    etFirstName.Text = value;
            }
        }

        public string MiddleName
        {
            get { return etMiddleName.Text.Trim(); }
            set
            {
                if (value != null)
                    etMiddleName.Text = value;
            }
        }

        public string LastName
        {
            get { return etLastName.Text.Trim(); }
            set
            {
                if (value != null)
                    etLastName.Text = value;
            }
        }

        public string CustomerId
        {
            get { return etCustomerId.Text.Trim(); }
            set
            {
                if (value != null)
                    etCustomerId.Text = value;
            }
        }

        public string CustomerBSN
        {
            get { return etBSN.Text.Trim(); }
            set
            {
                if (value != null)
                    etBSN.Text = value;
            }
        }

        public string CustomerDOB
        {
            get { return etDOB.Text.Trim(); }
            set
            {
                if (value != null)
                    etDOB.Text = value;
            }
        }

        public string CustomerEmail
        {
            get { return etEmail.Text.Trim(); }
            set
            {
                if (value != null)
                    etEmail.Text = value;
            }
        }

        public string StreetName
        {
            get { return etStreetName.Text.Trim(); }
            set
            {
                if (value != null)
                    etStreetName.Text = value;
            }
        }

        public string HouseNumber
        {
            get { return etHouseNumber.Text.Trim(); }
            set
            {
                if (value != null)
                    etHouseNumber.Text = value;
            }
        }

        public string HouseNumberAddition
        {
            get { return etHouseNumberAddition.Text.Trim(); }
            set
            {
                if (value != null)
                    etHouseNumberAddition.Text = value;
            }
        }

        public string ZipCode
        {
            get { return etZipCode.Text.Trim(); }
            set
            {
                if (value != null)
                    etZipCode.Text = value;
            }
        }

        public string City
        {
            get { return etCity.Text.Trim(); }
            set
            {
                if (value != null)
                    etCity.Text = value;
            }
        }
        #endregion
        #region Pick options
        /// <summary>
        /// Reads and writes the checkbox directly, including while it is hidden.
        /// </summary>
        public bool SendCopy
        {
            get { return cbSendCopy.Checked; }
            set { cbSendCopy.Checked = value; }
        }

        /// <summary>
        /// When the gender spinner is shown, a selection equal to the localized male label gives
        /// Male and anything else gives Female. When the spinner is hidden, the value comes from
        /// PersonalInfo, with 0 mapped to the enum default.
        /// </summary>
        public Gender CustomerGender
        {
            get
            {
                if (_AskGender)
                {
                    string selectedItem = (string)spGender.SelectedItem;

                    if (selectedItem.Equals(AppResources.PatientMale))
                        return Gender.Male;
                    else
                        return Gender.Female;
                }
                else
                {
                    if (PersonalInfo.Gender == 0)
                        return default(Gender);

                    return PersonalInfo.Gender;
                }
            }

            // Male selects index 0 and every other value selects index 1, matching the adapter
            // order set in OnCreateView.
            set
            {
                if (value == Gender.Male)
                    spGender.SetSelection(0);
                else
                    spGender.SetSelection(1);
            }
        }

        /// <summary>
        /// The getter returns the selected label. In the setter, null changes nothing, the Pharmacy
        /// and Home labels pick 0 and 1, and any other string, including an unknown one, picks 2.
        /// </summary>
        public string CustomerDeliveryType
        {
            get { return (string)spDeliveryType.SelectedItem; }
            set
            {
                if (value == null) return;

                if (value.Equals(PharmacyResources.Pharmacy))
                    spDeliveryType.SetSelection(0);
                else if (value.Equals(PharmacyResources.Home))
                    spDeliveryType.SetSelection(1);
                else
                    spDeliveryType.SetSelection(2);
            }
        }
        #endregion
        #endregion

        #region DateTime and Gender callbacks
        /// <summary>
        /// Moving focus away lets the date field fire FocusChange again on the next tap.
        /// </summary>
        public void OnDateCancel()
        {
            etEmail.RequestFocus();
        }

        /// <summary>
        /// The picker's month is zero-based, so monthOfYear 2 becomes March. The date is stored at
        /// midnight UTC, written to PersonalInfo at once, and shown in the dd-MM-yyyy format that
        /// ValidateInput parses.
        /// </summary>
        public void OnDateSet(Dramero.SpinnerDatePicker.DatePicker view, int year, int monthOfYear, int dayOfMonth)
        {
            DateOfBirth = new DateTime(year, monthOfYear + 1, dayOfMonth, 0, 0, 0, DateTimeKind.Utc);
            PersonalInfo.BirthDate = DateOfBirth;
            etDOB.Text = DateOfBirth.ToString("dd-MM-yyyy");
            etEmail.RequestFocus();
        }
        #endregion
    }

}
