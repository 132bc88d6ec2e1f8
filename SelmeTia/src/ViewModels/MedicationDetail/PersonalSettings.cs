/*
 * Holds the editable personal settings of a user product: nickname, prescriber, expiration date
 * and colour choice, shown in the order of Rows. Colors raises ValueChanged on every assignment,
 * even when the value is the same.
 */
using SelmeTia.Models.UserDB.PersonalInfo;
using System;

namespace SelmeTia.ViewModels.MedicationDetail
{
	public class Colors
	{
		public event Action ValueChanged;

		private string _selectedColor { get; set; }
		public string SelectedColor
		{
			get { return _selectedColor; }
			set
			{
				_selectedColor = value;
				ValueChanged?.Invoke();
			}
		}

		public string[] AllColors { get; set; }
	}

	public class PersonalSettings
    {
        private PersonalInfoPractitioner _practitioner;

        public Colors Colors;
        public TextField Nickname { get; set; }
        public TitledValue<string> Prescriber { get; set; }
        /// <summary>
        /// Writes the prescriber text as well, so Prescriber must already be set. A missing
        /// practitioner or empty name shows the placeholder.
        /// </summary>
        public PersonalInfoPractitioner PersonalInfoPractitioner { get => _practitioner; set {
				_practitioner = value;
				Prescriber.Value = value?.Name.IsNullOrEmpty() ?? true ? AppResources.EmptyTextfieldPlaceholder : value.Name;
		} }
        public TextField ExpirationDate { get; set; }

        public readonly PersonalSettingsRow[] Rows = new[] {
            PersonalSettingsRow.Nickname, PersonalSettingsRow.Prescriber, PersonalSettingsRow.ExpirationDate, PersonalSettingsRow.Colors
        };
    }
}
