/*
 * Edits the patient's personal details held in PersonalInfo.Instance. Once the view is inflated
 * and its fields are bound, the base class's database-connected hook copies the stored values into
 * the text fields and the gender spinner. StoreData copies them back, saves, and finishes the
 * hosting activity. The date of birth is never typed: focusing its field opens a spinner
 * date-picker dialog, and that dialog's OnDateSet callback sets CurrentDateOfBirth and the display
 * text, then moves focus away so the next focus reopens the picker. CurrentDateOfBirth, not the
 * field's text, is the value that gets stored.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

using SelmeTia.Models;
using SelmeTia.Droid.Components.Generic.Fragments;
using SelmeTia.Droid.Components.MedicalFile.Activities;
using SelmeTia.Models.UserDB.PersonalInfo;
using FR.Ganfra.Materialspinner;
using Dramero.SpinnerDatePicker;
using static Dramero.SpinnerDatePicker.DatePickerDialog;
using Android.Graphics;

namespace SelmeTia.Droid.Components.MedicalFile.Fragments
{
    public class GenericDataFragment : DataFragment, IOnDateSetListener
    {
        #region Data-access subviews
        EditText etFirstName;
        EditText etMiddleName;
        EditText etLastName;
        EditText etDOB;
        EditText etEmail;
        EditText etAddress;
        EditText etHouseNumber;
        EditText etHouseNumberAddition;
        EditText etZipcode;
        EditText etCity;
        EditText etInsurranceName;
        EditText etInsurranceNumber;
        MaterialSpinner spGender;

        /// <summary>
        /// Holds the chosen birth date, and DateTime.MinValue means none is set. StoreData writes
        /// this value rather than parsing etDOB's text.
        /// </summary>
        DateTime CurrentDateOfBirth;
        #endregion
        ProgressDialog pbLoading;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_generic_data, container, false);
            BindViews(view);
            return view;
        }

        private void BindViews(View view)
        {
            etFirstName = view.FindViewById<EditText>(Resource.Id.txtGenericFirstname);
            etMiddleName = view.FindViewById<EditText>(Resource.Id.txtGenericMiddleName);
            etLastName = view.FindViewById<EditText>(Resource.Id.txtGenericLastname);
            etDOB = view.FindViewById<EditText>(Resource.Id.txtGenericDateOfBirth);
            etEmail = view.FindViewById<EditText>(Resource.Id.txtGenericEmail);
            etAddress = view.FindViewById<EditText>(Resource.Id.txtGenericStreet);
            etHouseNumber = view.FindViewById<EditText>(Resource.Id.txtGenericNumber);
            etHouseNumberAddition = view.FindViewById<EditText>(Resource.Id.txtGenericAddition);
            etZipcode = view.FindViewById<EditText>(Resource.Id.txtGenericZipCode);
            etCity = view.FindViewById<EditText>(Resource.Id.txtGenericCity);
            etInsurranceName = view.FindViewById<EditText>(Resource.Id.txtGenericInsuranceCompany);
            etInsurranceNumber = view.FindViewById<EditText>(Resource.Id.txtGenericInsuranceNumber);
            spGender = view.FindViewById<MaterialSpinner>(Resource.Id.txtGenericGender);

            // The gender options are Male then Female, and SetData and StoreData both map spinner
            // positions 1 and 2 to these two genders.
            var adapter = new ArrayAdapter(Activity, Android.Resource.Layout.SimpleSpinnerDropDownItem, new string[] { AppResources.PatientMale, AppResources.PatientFemale });
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            spGender.Adapter = adapter;
            etDOB.FocusChange += (object sender, View.FocusChangeEventArgs e) =>
            {
                // FocusChange fires both when the field gains focus and when it loses it, so the
                // picker opens only when the field has just gained focus.
                if (etDOB.HasFocus)
                {
                    DateTime dateOfBirth = CurrentDateOfBirth;

                    // With no stored birth date, the picker starts at today's date.
                    if (dateOfBirth == DateTime.MinValue)
                    {
                        dateOfBirth = DateTime.Now;
                    }

                    // The picker's months are zero-based, hence Month - 1: a stored 15 March 1990
                    // opens as (1990, 2, 15). This fragment is the callback, so the chosen date
                    // arrives in OnDateSet.
                    SpinnerDatePickerDialogBuilder builder = new SpinnerDatePickerDialogBuilder()
                        .Context(Context)
                        .Callback(this)
                        .SpinnerTheme(Resource.Style.DatePickerSpinner)
                        .DefaultDate(dateOfBirth.Year, dateOfBirth.Month - 1, dateOfBirth.Day);
                    builder.Build().Show();              
                }
            };
        }

        protected override void OnDatabaseConnected()
        {
            SetData();
        }

        #region UI

        private void SetData()
        {
            // Fills every field from the shared PersonalInfo instance, which is the same instance
            // StoreData later writes back to.
            var data = PersonalInfo.Instance;

            etFirstName.Text = data.FirstName;
            etMiddleName.Text = data.MiddleName;
            etLastName.Text = data.LastName;

            // An unset birth date leaves the field's text as it is, yet CurrentDateOfBirth still
            // copies MinValue, so the picker then defaults to today.
            if (data.BirthDate != DateTime.MinValue)
            {
                etDOB.Text = data.BirthDate.ToString("dd MMM yyyy");
            }

            CurrentDateOfBirth = data.BirthDate;

            etEmail.Text = data.Email;
            etAddress.Text = data.Street;

            // HouseNumber is nullable, and a null value leaves the field untouched instead of
            // showing any text.
            if (data.HouseNumber != null)
            {
                etHouseNumber.Text = data.HouseNumber.ToString();
            }

            etHouseNumberAddition.Text = data.HouseNumberAddition;
            etZipcode.Text = data.Zipcode;
            etCity.Text = data.City;
            etInsurranceName.Text = data.InsuranceName;
            etInsurranceNumber.Text = data.InsuranceNumber;

            // A gender other than Male or Female leaves the spinner selection unchanged.
            switch (data.Gender)
            {
                case Gender.Male:
                    this.spGender.SetSelection(1);
                    break;
                case Gender.Female:
                    this.spGender.SetSelection(2);
                    break;
            }
        }
        #endregion

        #region DataFragment
        public void StoreData()
        {
            // Reads each field back into PersonalInfo.Instance, then saves and closes the hosting
            // activity. Save runs before Finish, so the data is stored before the screen goes
            // away.
            var data = PersonalInfo.Instance;
            data.FirstName = etFirstName.Text;
            data.MiddleName = etMiddleName.Text;
            data.LastName = etLastName.Text;
            data.BirthDate = CurrentDateOfBirth;
            data.Email = etEmail.Text;
            data.Street = etAddress.Text;

            // An empty house-number field clears the value. Text that does not parse as an int,
            // such as "12a", leaves the previous HouseNumber unchanged.
            if (etHouseNumber.Text.Length == 0)
            {
                data.HouseNumber = null;
            }
            else
            {
                int number;
                if (Int32.TryParse(etHouseNumber.Text, out number))
                {
                    data.HouseNumber = number;
                }
            }

            data.HouseNumberAddition = etHouseNumberAddition.Text;
            data.Zipcode = etZipcode.Text;
            data.City = etCity.Text;
            data.InsuranceName = etInsurranceName.Text;
            data.InsuranceNumber = etInsurranceNumber.Text;

            // Positions other than 1 and 2 store Gender.None, mirroring the mapping used in
            // SetData.
            Gender gender = Gender.None;
            switch (this.spGender.SelectedItemPosition)
            {
                case 1:
                    gender = Gender.Male;
                    break;
                case 2:
                    gender = Gender.Female;
                    break;
            }

            data.Gender = gender;

            data.Save();

            Activity.Finish();
        }

        #endregion

        private void ClearDobFocus()
        {
            // Moving focus to the email field makes the date field lose focus, so focusing it
            // again raises FocusChange and reopens the picker.
            etEmail.RequestFocus();
        }

        public void OnDateSet(Dramero.SpinnerDatePicker.DatePicker view, int year, int monthOfYear, int dayOfMonth)
        {
            // monthOfYear is zero-based, so (1990, 2, 15) becomes 15 March 1990, stored as
            // midnight with UTC kind.
            this.CurrentDateOfBirth = new DateTime(year, monthOfYear + 1, dayOfMonth, 0, 0, 0, DateTimeKind.Utc);
            this.etDOB.Text = CurrentDateOfBirth.ToString("dd MMM yyyy");

            ClearDobFocus();
        }
    }
}
