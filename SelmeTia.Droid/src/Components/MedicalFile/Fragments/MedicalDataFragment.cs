/*
 * Shows and edits the user's medical data: length and weight with a live BMI readout, blood type,
 * a pregnancy switch, and lists of practitioners, allergies and illnesses. OnCreateView inflates
 * the layout and BindViews wires the widgets, then OnDatabaseConnected loads the shared
 * PersonalInfo instance and SetData fills those widgets, so binding must come first. The scalar
 * fields go back into the model only when StoreData runs, which saves and then finishes the host
 * activity. List entries are different: their dialogs save or delete each entry at once. Three
 * dictionaries map each model entry to its row view so that edits and removals can find that row
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Text;
using Android.Views;
using Android.Widget;
using FR.Ganfra.Materialspinner;
using SelmeTia.Droid.Components.Generic.Abstracts;
using SelmeTia.Droid.Components.Generic.Fragments;
using SelmeTia.Droid.Helpers;
using SelmeTia.Droid.Components.MedicalFile.Activities;
using PersonalInfo = SelmeTia.Models.UserDB.PersonalInfo;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace SelmeTia.Droid.Components.MedicalFile.Fragments
{
    /// <summary>
    /// Fragment with all medical settings, like weight, length and BMI
    /// </summary>
    public class MedicalDataFragment : DataFragment
    {
        /// <summary>
        /// Null until OnDatabaseConnected assigns the shared instance, so SetData, StoreData and
        /// every list helper need the database callback to have run first.
        /// </summary>
        private PersonalInfo.PersonalInfo personalInfo;
        
        private EditText etLength;
        private EditText etWeight;
        private MaterialSpinner spBloodType;
        private Switch swPregnant;
        /// <summary>
        /// Keys are the model objects themselves, so a row is found by the same instance that
        /// created it. Dictionary.Add throws if the same entry is added twice.
        /// </summary>
        private Dictionary<PersonalInfo.PersonalInfoPractitioner, View> PractitionerViews = new Dictionary<PersonalInfo.PersonalInfoPractitioner, View>();
        private Dictionary<PersonalInfo.PersonalInfoAllergy, View> AllergyViews = new Dictionary<PersonalInfo.PersonalInfoAllergy, View>();
        private Dictionary<PersonalInfo.PersonalInfoIllness, View> IllnessViews = new Dictionary<PersonalInfo.PersonalInfoIllness, View>();
        /// <summary>
        /// The spinner shows these entries in this order. StoreData turns position 0 into a null
        /// blood type and any other position into that entry's text.
        /// </summary>
        private string[] bloodTypes = new string[] { "Onbekend", "O-", "O+", "A-", "A+", "B-", "B+", "AB-", "AB+" };
        
        /// <summary>
        /// Each "no items" label is hidden while its list has rows and shown again when the last
        /// row is removed.
        /// </summary>
        private TextView txtNoPractitioners;
        private TextView txtNoAllergies;
        private TextView txtNoIllnesses;
        private TextView txtBMI;

        private LinearLayout llPractitioners;
        private LinearLayout llAllergies;
        private LinearLayout llIllnesses;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_medicaldata, container, false);

            BindViews(view);

            return view;
        }

        protected override void OnDatabaseConnected()
        {
            personalInfo = PersonalInfo.PersonalInfo.Instance;
            
            SetData();
        }

        private void BindViews(View view)
        {
            etLength = view.FindViewById<EditText>(Resource.Id.txt_dl_length);

            etWeight = view.FindViewById<EditText>(Resource.Id.txt_dl_weight);
            txtBMI = view.FindViewById<TextView>(Resource.Id.txt_dl_bmi);
            // Both fields share one handler, so the BMI is recomputed on every edit, including
            // when SetData fills the fields in code.
            etLength.TextChanged += UpdateBMI;
            etWeight.TextChanged += UpdateBMI;

            etWeight.AddDecimalTextWatcher();

            spBloodType = view.FindViewById<MaterialSpinner>(Resource.Id.sp_dl_blood_type);
            // The adapter gets a list copy of bloodTypes. The spinner positions therefore follow
            // the array order that SetData and StoreData rely on.
            ArrayAdapter bloodTypeAdapter = new ArrayAdapter(Activity, Android.Resource.Layout.SimpleListItem1, bloodTypes.ToList());
            bloodTypeAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            spBloodType.Adapter = bloodTypeAdapter;

            swPregnant = view.FindViewById<Switch>(Resource.Id.switch_dl_pregnant);

            Button bAddPractitioner = view.FindViewById<Button>(Resource.Id.btn_dl_add_practitioner);
            txtNoPractitioners = view.FindViewById<TextView>(Resource.Id.txt_dl_no_practitioners);
            llPractitioners = view.FindViewById<LinearLayout>(Resource.Id.ll_dl_practitioners);
            BitmapHelpers.ColorButtonDrawables(Activity, bAddPractitioner, Resource.Color.colorPositive);
            // Practitioners are added through a separate activity, unlike allergies and illnesses,
            // which use in-place dialogs.
            bAddPractitioner.Click += (sender, args) =>
            {
                StartActivity(new Android.Content.Intent(Context, typeof(AddPractitionerActivity)));
            };

            Button bAddAllergy = view.FindViewById<Button>(Resource.Id.btn_dl_add_allergy);
            txtNoAllergies = view.FindViewById<TextView>(Resource.Id.txt_dl_no_allergies);
            llAllergies = view.FindViewById<LinearLayout>(Resource.Id.ll_dl_allergies);
            BitmapHelpers.ColorButtonDrawables(Activity, bAddAllergy, Resource.Color.colorPositive);
            bAddAllergy.Click += (sender, args) =>
            {
                ShowAllergyDialog();
            };

            Button bAddIllness = view.FindViewById<Button>(Resource.Id.btn_dl_add_illness);
            txtNoIllnesses = view.FindViewById<TextView>(Resource.Id.txt_dl_no_illnesses);
            llIllnesses = view.FindViewById<LinearLayout>(Resource.Id.ll_dl_illnesses);
            BitmapHelpers.ColorButtonDrawables(Activity, bAddIllness, Resource.Color.colorPositive);
            bAddIllness.Click += (sender, args) =>
            {
                ShowIllnessDialog();
            };
        }

        /// <summary>
        /// Updates the BMI of the user and the color of the BMI TextView
        /// </summary>
        private void UpdateBMI(object sender, Android.Text.TextChangedEventArgs e)
        {
            // Length is parsed with double.TryParse in the current culture, while weight goes
            // through the TryGetDoubleValue extension, so the two fields can accept different
            // decimal formats.
            var lengthValid = double.TryParse(etLength.Text, out double length);
            var weightValid = etWeight.TryGetDoubleValue(out double weight);
            // Both values must parse and be at least 0.001. Rejecting zero keeps a length of 0
            // from producing an infinite BMI through division by zero.
            if (!lengthValid || !weightValid || length < 0.001 || weight < 0.001)
            {
                txtBMI.Text = AppResources.MedicalDataBMIUnknown;
                UpdateBmiColor();
                return;
            }

            // BMI = weight / (length in cm / 100)^2
            length /= 100;

            // Length is entered in centimetres and converted to metres above. For example, 180 cm
            // and 75 kg give 75 / (1.8 × 1.8) = 75 / 3.24 ≈ 23.1.
            double BMI = weight / (length * length);
            // The formatted string comes from AppResources.MedicalDataBMI, which receives the
            // unrounded double.
            txtBMI.Text = String.Format(AppResources.MedicalDataBMI, BMI);

            UpdateBmiColor(BMI);
        }

        /// <summary>
        /// Called with no argument when the BMI is unknown, so the text falls back to the prompt
        /// colour.
        /// </summary>
        private void UpdateBmiColor(double? BMI = null)
        {
            if(BMI == null)
            {
                txtBMI.SetTextColor(new Color(ContextCompat.GetColor(Context, Resource.Color.colorPrompt)));
                return;
            }

            double _BMI = (double)BMI;

            // The checks run from high to low, and each lower threshold overwrites the previous
            // choice. A BMI of 30 or more keeps colorUnderweight, 25 up to 30 gets
            // colorNormalWeight, 20 up to 25 gets colorPositive and below 20 gets colorOverweight.
            // The 23.1 example ends on colorPositive.
            int color = Resource.Color.colorUnderweight;

            if(_BMI < 30)
            {
                color = Resource.Color.colorNormalWeight;
            }

            if(_BMI < 25)
            {
                color = Resource.Color.colorPositive;
            }

            if(_BMI < 20)
            {
                color = Resource.Color.colorOverweight;
            }

            // ContextCompat.GetColor resolves the resource id to an ARGB int, which is then
            // wrapped in a Color for SetTextColor.
            txtBMI.SetTextColor(new Color(ContextCompat.GetColor(Context, color)));
        }

        /// <summary>
        /// Fill all UI element with the medicaldata
        /// </summary>
        private void SetData()
        {
            // NOTE: Using toList here, since we are removing elements from the lists in the RemoveView. This will cause
            // iteration exceptions because "the source has changed". To prevent this, make a copy.

            // Remove all dynamic data
            foreach (var practitioner in PractitionerViews.Keys.ToList())
                RemoveView(practitioner);

            // Clearing all three maps first lets SetData run again without duplicating rows or
            // hitting duplicate-key errors from Dictionary.Add.
            foreach (var allergy in AllergyViews.Keys.ToList())
                RemoveView(allergy);

            foreach (var illness in IllnessViews.Keys.ToList())
                RemoveView(illness);

            // Set the static values
            if (PersonalInfo.PersonalInfo.Instance.Gender != Models.Gender.Female)
            {
                // This check reads the singleton directly instead of the personalInfo field. Both
                // point to the same instance assigned in OnDatabaseConnected.
                swPregnant.Visibility = ViewStates.Gone;
            }

            if (personalInfo.Length != null)
            {
                // Setting the text fires UpdateBMI, so the BMI label updates as soon as the stored
                // values load.
                etLength.Text = personalInfo.Length.ToString();
            }
            if (personalInfo.Weight != null)
            {
                etWeight.Text = personalInfo.Weight.ToString();
            }
            if (personalInfo.BloodType != null)
            {
                // The position is the array index plus one. For example, "O+" at index 2 selects
                // position 3. A stored value that is not in the array gives IndexOf -1 and selects
                // position 0, which StoreData saves back as null.
                int pos = Array.IndexOf(bloodTypes, personalInfo.BloodType);
                spBloodType.SetSelection(pos + 1);
            }
            swPregnant.Checked = personalInfo.Pregnant;

            // Rows are appended in the order the model's lists hold them. Each AddView also hides
            // the matching "no items" label.
            foreach (PersonalInfo.PersonalInfoPractitioner practitioner in personalInfo.Practitioners)
            {
                AddView(practitioner);
            }

            foreach (PersonalInfo.PersonalInfoIllness illness in personalInfo.Illnesses)
            {
                AddView(illness);
            }

            foreach (PersonalInfo.PersonalInfoAllergy allergy in personalInfo.Allergies)
            {
                AddView(allergy);
            }
        }

        /// <summary>
        /// Save all data to the local medicalinfo object
        /// </summary>
        public void StoreData()
        {
            // An empty field clears the length. A non-integer entry such as "180.5" fails
            // int.TryParse and leaves the previous length untouched, even though UpdateBMI accepts
            // it as a double.
            if (etLength.Text.Length == 0)
            {
                personalInfo.Length = null;
            }
            else if (int.TryParse(etLength.Text, out int length))
            {
                personalInfo.Length = length;
            }

            if (etWeight.Text.Length == 0)
            {
                personalInfo.Weight = null;
            }
            else if (etWeight.TryGetDoubleValue(out var weight))
            {
                personalInfo.Weight = weight;
            }

            // Position 0 means no blood type. Any other position stores the selected string from
            // bloodTypes as it is.
            if (spBloodType.SelectedItemPosition == 0)
            {
                personalInfo.BloodType = null;
            }
            else
            {
                personalInfo.BloodType = (string)spBloodType.SelectedItem;
            }

            personalInfo.Pregnant = swPregnant.Checked;
            
            // Save stuff
            personalInfo.Save();
            // Finish runs only after Save, so the activity closes with the scalar values already
            // persisted. Allergies, illnesses and practitioners were saved earlier by their
            // dialogs.
            Activity.Finish();
        }

        /// <summary>
        /// Adds a UI element in the list with practitioners
        /// </summary>
        /// <param name="practitioner"></param>
        private void AddView(PersonalInfo.PersonalInfoPractitioner practitioner)
        {
            // Hiding the empty label on every add is harmless. Only RemoveView decides when it
            // becomes visible again.
            txtNoPractitioners.Visibility = ViewStates.Gone;
            // Passing null makes SetView inflate a new practitioner row. Later edits pass the
            // existing view back in to refresh it in place.
            View view = SetView(null, practitioner);
            llPractitioners.AddView(view);

            // The click handler captures this practitioner instance, so the dialog edits the same
            // object that is used as the dictionary key.
            view.Click += (sender, args) =>
            {
                ShowPractionerDialog(practitioner);
            };

            PractitionerViews.Add(practitioner, view);
        }

        /// <summary>
        /// Removes a UI element from the list with practitioners
        /// </summary>
        /// <param name="practitioner"></param>
        private void RemoveView(PersonalInfo.PersonalInfoPractitioner practitioner)
        {
            // The indexer throws KeyNotFoundException if the practitioner has no row. Callers must
            // therefore pass only entries added through AddView.
            llPractitioners.RemoveView(PractitionerViews[practitioner]);
            PractitionerViews.Remove(practitioner);

            if (PractitionerViews.Count == 0)
            {
                txtNoPractitioners.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Adds a UI element to the allergy list
        /// </summary>
        /// <param name="allergy"></param>
        private void AddView(PersonalInfo.PersonalInfoAllergy allergy)
        {
            txtNoAllergies.Visibility = ViewStates.Gone;
            // Allergies use the generic row with only a title. The subtitle is null, so SetView
            // hides it.
            View view = SetView(null, allergy.Description, null);
            llAllergies.AddView(view);

            view.Click += (sender, args) =>
            {
                ShowAllergyDialog(allergy);
            };

            AllergyViews.Add(allergy, view);
        }

        /// <summary>
        /// Removes a UI element from the list with allergies
        /// </summary>
        /// <param name="allergy"></param>
        private void RemoveView(PersonalInfo.PersonalInfoAllergy allergy)
        {
            // Same contract as the practitioner version: the allergy must already be a key in
            // AllergyViews.
            llAllergies.RemoveView(AllergyViews[allergy]);
            AllergyViews.Remove(allergy);

            if (AllergyViews.Count == 0)
            {
                txtNoAllergies.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Adds a UI element to the illness list
        /// </summary>
        /// <param name="illness"></param>
        private void AddView(PersonalInfo.PersonalInfoIllness illness)
        {
            txtNoIllnesses.Visibility = ViewStates.Gone;
            // Illness rows use the same generic layout as allergies, titled with the description.
            View view = SetView(null, illness.Description, null);
            llIllnesses.AddView(view);

            view.Click += (sender, args) =>
            {
                ShowIllnessDialog(illness);
            };

            IllnessViews.Add(illness, view);
        }

        /// <summary>
        /// Removes a UI element from the list with illnesses
        /// </summary>
        /// <param name="illness"></param>
        private void RemoveView(PersonalInfo.PersonalInfoIllness illness)
        {
            // Throws if the illness was never added, since the dictionary indexer is used before
            // Remove.
            llIllnesses.RemoveView(IllnessViews[illness]);
            IllnessViews.Remove(illness);

            if (IllnessViews.Count == 0)
            {
                txtNoIllnesses.Visibility = ViewStates.Visible;
            }
        }

        private string GetPractitionerTitle(PersonalInfo.PersonalInfoPractitioner practitioner)
        {
            // Builds a label like "Name (Specialism)". The parenthesised part is left out when the
            // specialism is null or empty.
            string str = practitioner.Name;

            if (practitioner.Specialism != null && practitioner.Specialism.Length > 0)
                str += " ("+practitioner.Specialism+")";

            return str;
        }

        private string GetPractitionerSubtitle(PersonalInfo.PersonalInfoPractitioner practitioner)
        {
            // Joins organisation and city with ", " only when both are present. Organisation "X"
            // with city "Y" gives "X, Y", a city alone gives "Y", and neither gives an empty
            // string that hides the row's subtitle.
            string str = practitioner.Organisation ?? "";

            if (!practitioner.City.IsNullOrEmpty())
            {
                if(!str.IsNullOrEmpty())
                    str += ", ";

                str += practitioner.City;
            }

            return str;
        }

        /// <summary>
        /// A null allergy opens the dialog in add mode. An existing allergy opens it in edit mode,
        /// with its description prefilled and an extra delete button.
        /// </summary>
        private void ShowAllergyDialog(PersonalInfo.PersonalInfoAllergy allergy = null)
        {
            string action = "Voeg toe";
            LinearLayout layout = new LinearLayout(Activity);
            float density = Resources.DisplayMetrics.Density;
            // Converts 16 dp to pixels, rounded by adding 0.5 before truncation. At density 2.0
            // this gives 16 × 2 + 0.5 = 32.5, truncated to 32 px.
            int padding = (int)(16 * density + 0.5f);
            layout.SetPadding(padding, 0, padding, 0);
            layout.Orientation = Orientation.Vertical;

            EditText allergyName = new EditText(Activity);
            allergyName.Hint = "Allergie";
            if (allergy != null)
            {
                allergyName.Text = allergy.Description;
            }
            layout.AddView(allergyName);

            if (allergy != null)
            {
                action = "Pas aan";
            }
            else
            {
                action = "Voeg toe";
            }

            AlertDialog.Builder alert = new AlertDialog.Builder(Activity);

            alert.SetView(layout);
            alert.SetTitle("Allergie");
            // The lambda captures allergyName and allergy. When the button is pressed, it reads
            // the current text and either creates a new entry or mutates and saves the existing
            // one.
            alert.SetPositiveButton(action, (senderAlert, android) =>
            {
                if (allergy == null)
                {
                    addNewAllergy(allergyName.Text);
                }
                else
                {
                    // The description is changed on the shared model object before updateAllergy
                    // saves it and refreshes its row.
                    allergy.Description = allergyName.Text;
                    updateAllergy(allergy);
                }
            });
            alert.SetNegativeButton("Annuleer", (senderAlert, android) => { });
            if (allergy != null)
            {
                // Delete is offered only in edit mode, since a new allergy has no row or stored
                // record to remove yet.
                alert.SetNeutralButton("Verwijder", (senderAlert, android) =>
                {
                    RemoveAllergy(allergy);
                });
            }
            alert.Create().Show();
        }

        /// <summary>
        /// Mirrors ShowAllergyDialog for illnesses: null means add, and an existing entry means
        /// edit with delete available.
        /// </summary>
        private void ShowIllnessDialog(PersonalInfo.PersonalInfoIllness illness = null)
        {
            string action = "Voeg toe";
            LinearLayout layout = new LinearLayout(Activity);
            float density = Resources.DisplayMetrics.Density;
            int padding = (int)(16 * density + 0.5f);
            layout.SetPadding(padding, 0, padding, 0);
            layout.Orientation = Orientation.Vertical;

            EditText illnessName = new EditText(Activity);
            illnessName.Hint = "Aandoening";
            if (illness != null)
            {
                illnessName.Text = illness.Description;
            }
            layout.AddView(illnessName);

            if (illness != null)
            {
                action = "Pas aan";
            }
            else
            {
                action = "Voeg toe";
            }

            AlertDialog.Builder alert = new AlertDialog.Builder(Activity);

            alert.SetView(layout);
            alert.SetTitle("Aandoening");
            alert.SetPositiveButton(action, (senderAlert, android) =>
            {
                if (illness == null)
                {
                    // The typed text is passed as is to addNewIllness, which creates, saves and
                    // displays the new entry.
                    addNewIllness(illnessName.Text);
                }
                else {
                    illness.Description = illnessName.Text;
                    updateIllness(illness);
                }
            });
            alert.SetNegativeButton("Annuleer", (senderAlert, android) => { });
            if (illness != null)
            {
                alert.SetNeutralButton("Verwijder", (senderAlert, android) =>
                {
                    RemoveIllness(illness);
                });
            }
            alert.Create().Show();
        }

        /// <summary>
        /// Creates a new practitioner-dialog that uses a SimpleTextPrompt
        /// </summary>
        /// <param name="practitioner">A practitioner object</param>
        private void ShowPractionerDialog(PersonalInfo.PersonalInfoPractitioner practitioner = null)
        {
            // A null argument creates a fresh practitioner and marks it as new. Existing
            // practitioners come from their row's click handler.
            bool newItem = false;
            if (practitioner == null)
            {
                newItem = true;
                practitioner = new PersonalInfo.PersonalInfoPractitioner();
            }

            // The instance version supplies callbacks that keep this fragment's rows in sync. The
            // static version does the model work: saving, deleting and linking to PersonalInfo.
            ShowPractionerDialog(Context, practitioner, newItem, (p) =>
            {
                if (newItem)
                {
                    personalInfo.Practitioners.Add(practitioner);
                    AddView(practitioner);
                }
                else
                {
                    // For an existing entry the same row view is refilled, because the
                    // practitioner object is still the dictionary key.
                    SetView(PractitionerViews[practitioner], practitioner);
                }
            }, () =>
            {
                // The static dialog has already called Delete before this callback runs, so
                // RemovePractitioner only updates the list and the row.
                RemovePractitioner(practitioner);
            });
        }

        /// <summary>
        /// Public and static so it can be opened with any Context, not just this fragment. The
        /// callbacks let each caller update its own UI after a save or delete.
        /// </summary>
        public static void ShowPractionerDialog(Android.Content.Context context, PersonalInfo.PersonalInfoPractitioner practitioner, bool newItem, Action<PersonalInfo.PersonalInfoPractitioner> practitionerSaved, Action practitionerRemoved)
        {
            PersonalInfo.PersonalInfo personalInfo = PersonalInfo.PersonalInfo.Instance;

            LinearLayout layout = new LinearLayout(context);
            string action;

            float density = context.Resources.DisplayMetrics.Density;
            int padding = (int)(16 * density + 0.5f);
            layout.SetPadding(padding, 0, padding, 0);
            layout.Orientation = Orientation.Vertical;

            // Name, specialism and city can be edited only when there is no AGB code. With a code
            // present, they are shown as read-only text and the EditText variables stay null.
            bool agbValuesEditable = practitioner.AgbCode.IsNullOrWhiteSpace();

            EditText practitionerName = null;
            EditText practitionerSpecialism = null;
            EditText practitionerCity = null;

            if (agbValuesEditable)
            {
                practitionerName = new EditText(context)
                {
                    Hint = "Behandelaar",
                    InputType = InputTypes.TextVariationPersonName | InputTypes.TextFlagCapWords,
                    Text = practitioner.Name
                };
                layout.AddView(practitionerName);

                practitionerSpecialism = new EditText(context)
                {
                    Hint = "Specialisme",
                    InputType = InputTypes.TextVariationPersonName | InputTypes.TextFlagCapWords,
                    Text = practitioner.Specialism
                };
                layout.AddView(practitionerSpecialism);

                practitionerCity = new EditText(context)
                {
                    Hint = "Plaats",
                    InputType = InputTypes.TextVariationPostalAddress | InputTypes.TextFlagCapWords,
                    Text = practitioner.City
                };
                layout.AddView(practitionerCity);
            }
            else
            {
                // The first read-only line gets 64 px of top padding to separate it from the
                // dialog title.
                AddTextView(context, layout, practitioner.Name, 64);
                AddTextView(context, layout, practitioner.Specialism);
                AddTextView(context, layout, practitioner.City);
                AddTextView(context, layout, "Agb code: " + practitioner.AgbCode);
            }

            // Organisation and phone number are always editable, whether or not an AGB code is
            // set.
            var practitionerOrganisation = new EditText(context)
            {
                Hint = "Ziekenhuis/Instantie",
                InputType = InputTypes.TextVariationPersonName | InputTypes.TextFlagCapWords,
                Text = practitioner.Organisation
            };
            layout.AddView(practitionerOrganisation);

            var practitionerPhone = new EditText(context)
            {
                Hint = "Tel. nummer",
                InputType = InputTypes.ClassPhone,
                Text = practitioner.Phonenumber
            };
            layout.AddView(practitionerPhone);

            action = newItem ? "Voeg toe" : "Pas aan";

            var builder = new AlertDialog.Builder(context);
            builder.SetTitle("Behandelaar");
            builder.SetView(layout);
            builder.SetPositiveButton(action, (senderAlert, android) =>
            {
                // A new practitioner is linked to PersonalInfo and added to its list before
                // saving, so the stored record has its parent set.
                if (newItem)
                {
                    practitioner.PersonalInfo = personalInfo;
                    personalInfo.Practitioners.Add(practitioner);
                }
                
                // Guarded by the same flag that created the fields, so the null EditTexts from the
                // AGB branch are never read.
                if (agbValuesEditable)
                {
                    practitioner.Name = practitionerName.Text;
                    practitioner.Specialism = practitionerSpecialism.Text;
                    practitioner.City = practitionerCity.Text;
                }

                practitioner.Organisation = practitionerOrganisation.Text;
                practitioner.Phonenumber = practitionerPhone.Text;

                // The record is saved before the callback runs, so practitionerSaved receives an
                // already persisted object.
                practitioner.Save();

                practitionerSaved?.Invoke(practitioner);
            });
            builder.SetNegativeButton("Annuleer", (senderAlert, android) => { });
            if (!newItem)
            {
                builder.SetNeutralButton("Verwijder", (senderAlert, android) =>
                {
                    // The record is deleted from storage first. practitionerRemoved then lets the
                    // caller drop its in-memory references and rows.
                    practitioner.Delete();

                    practitionerRemoved?.Invoke();
                });
            }
            builder.Create().Show();
        }

        private static void AddTextView(Android.Content.Context context, ViewGroup view, string text, int marginTop = 0)
        {
            var textView = new TextView(context)
            {
                Text = text,
                TextSize = 18
            };
            // The marginTop value is applied as top padding, and all padding values here are raw
            // pixels without density scaling.
            textView.SetPadding(16, marginTop, 16, 16);

            view.AddView(textView);
        }

        private void updatePractitioner(PersonalInfo.PersonalInfoPractitioner practitioner)
        {
            // Saves first, then refreshes the existing row. The practitioner must already be a key
            // in PractitionerViews.
            practitioner.Save();

            SetView(PractitionerViews[practitioner], practitioner);
        }

        private void RemovePractitioner(PersonalInfo.PersonalInfoPractitioner practitioner)
        {
            // Only updates the in-memory list and the UI. The stored record is deleted by the
            // static dialog before this runs.
            personalInfo.Practitioners.Remove(practitioner);
            RemoveView(practitioner);
        }

        private void addNewAllergy(string allergyString)
        {
            // Sets the description and parent link before Save, then adds the entry to the model
            // list and the UI only after it has been saved.
            PersonalInfo.PersonalInfoAllergy allergy = new PersonalInfo.PersonalInfoAllergy();

            allergy.Description = allergyString;
            allergy.PersonalInfo = personalInfo;

            allergy.Save();

            personalInfo.Allergies.Add(allergy);

            AddView(allergy);
        }

        private void updateAllergy(PersonalInfo.PersonalInfoAllergy allergy)
        {
            allergy.Save();

            // Refreshes the row title in place. The null subtitle keeps the subtitle hidden.
            SetView(AllergyViews[allergy], allergy.Description);
        }

        private void RemoveAllergy(PersonalInfo.PersonalInfoAllergy allergy)
        {
            // The stored record is deleted first, then the allergy is removed from the model list
            // and its row is removed, which may reveal the "no allergies" label.
            allergy.Delete();

            personalInfo.Allergies.Remove(allergy);
            RemoveView(allergy);
        }

        private void addNewIllness(string illnessString)
        {
            // Follows the same create, save, add-to-list, add-row order as addNewAllergy.
            PersonalInfo.PersonalInfoIllness illness = new PersonalInfo.PersonalInfoIllness();

            illness.Description = illnessString;
            illness.PersonalInfo = personalInfo;

            illness.Save();

            personalInfo.Illnesses.Add(illness);

            AddView(illness);
        }

        private void updateIllness(PersonalInfo.PersonalInfoIllness illness) {
            illness.Save();

            // Reuses the existing row from IllnessViews, so the illness must already have been
            // added through AddView.
            SetView(IllnessViews[illness], illness.Description);
        }

        private void RemoveIllness(PersonalInfo.PersonalInfoIllness illness)
        {
            // Deletes the stored record, then removes the illness from the model list and from the
            // screen.
            illness.Delete();

            personalInfo.Illnesses.Remove(illness);
            RemoveView(illness);
        }

        // Generic views
        private View SetView(View view, string Title, string SubTitle = null)
        {
            // Inflating with a null root gives a detached view. The caller then attaches it to the
            // right LinearLayout.
            if (view == null)
            {
                view = LayoutInflater.From(Activity).Inflate(Resource.Layout.view_doctor_event, null);
            }

            TextView txtTitle = view.FindViewById<TextView>(Resource.Id.txt_de_title);
            TextView txtSubtitle = view.FindViewById<TextView>(Resource.Id.txt_de_subtitle);

            txtTitle.Text = Title;

            // An empty or null subtitle hides the subtitle view. The text is still assigned
            // afterwards, so it becomes null or empty.
            if (string.IsNullOrEmpty(SubTitle))
            {
                txtSubtitle.Visibility = ViewStates.Gone;
            }

            txtSubtitle.Text = SubTitle;
            return view;
        }

        // Detailed views
        private View SetView(View view, PersonalInfo.PersonalInfoPractitioner practitioner)
        {
            // When a view is passed in, it is an existing row that gets refilled. The visibility
            // branches below therefore set both Gone and Visible, so a reused row shows edits
            // correctly.
            if (view == null)
            {
                view = LayoutInflater.From(Activity).Inflate(Resource.Layout.view_medicaldata_practitioner, null);
            }

            TextView txtName = view.FindViewById<TextView>(Resource.Id.txt_de_title);
            txtName.Text = GetPractitionerTitle(practitioner);

            TextView txtLocation = view.FindViewById<TextView>(Resource.Id.txt_de_subtitle);
            string location = GetPractitionerSubtitle(practitioner);

            // The subtitle comes from GetPractitionerSubtitle and is hidden when both organisation
            // and city are empty.
            if (location.IsNullOrEmpty())
            {
                txtLocation.Visibility = ViewStates.Gone;
            }
            else
            {
                txtLocation.Visibility = ViewStates.Visible;
            }

            txtLocation.Text = location;

            TextView txtPhone = view.FindViewById<TextView>(Resource.Id.txt_dmp_phone);

            // The phone line is shown only when a number is present, and is re-shown if a later
            // edit adds one.
            if (practitioner.Phonenumber.IsNullOrEmpty())
            {
                txtPhone.Visibility = ViewStates.Gone;
            }
            else
            {
                txtPhone.Visibility = ViewStates.Visible;
            }

            txtPhone.Text = practitioner.Phonenumber;

            return view;
        }
    }
}
