/*
 * Holds whether one detail-screen section is hidden and raises HiddenChanged only when that value
 * actually changes.
 */
using System;

namespace SelmeTia.ViewModels.MedicationDetail
{
	public class MedicationDetailSection
	{
		private bool _hidden;

		public MedicationDetailSectionType SectionType { get; set; }

		public bool Hidden
		{
			get { return _hidden; }
			set
			{
				if (_hidden != value)
				{
					_hidden = value;
					HiddenChanged?.Invoke();
				}
			}
		}

		public event Action HiddenChanged;
	}
}
