/*
 * Holds a date and a medicine id as a synched record that is its own object and table type;
 * loading children does nothing.
 */
using System;
using SelmeTia.Models.UserDB;
using SelmeTia.Services;
using SelmeTia.Database;

namespace SelmeTia.Models.UserDB
{
	public partial class NEF_AttackMedicineIntake : SynchedBase<NEF_AttackMedicineIntake, NEF_AttackMedicineIntake, NEF_AttackMedicineIntake.Child>
	{
		protected override void LoadChild(NEF_AttackMedicineIntake.Child child, bool selfIsSaved)
		{
		}
		 
		public DateTime Date {
			get;
			set;
		}
		public string MedicineId {
			get;
			set;
		}

	}
}
