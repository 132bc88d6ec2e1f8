/*
 * Part of NEF_AttackMedicineIntake that names its table and declares an empty Child enum.
 */
using Newtonsoft.Json;

namespace SelmeTia.Models.UserDB
{
	[JsonObject(Title = "NEF_AttackMedicineIntake")]
	public partial class NEF_AttackMedicineIntake
	{
		static NEF_AttackMedicineIntake()
		{
			TableName = "NEF_AttackMedicineIntake";
		}

		public enum Child { }
	}
}
