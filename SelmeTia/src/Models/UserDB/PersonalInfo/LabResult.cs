using System;

namespace SelmeTia.Models.UserDB.PersonalInfo
{
    // One measurement of a PersonalInfoLabResult, kept in its serialized results.
    public class LabResult
    {
        public DateTime Date { get; set; }

        /// <summary>
        /// Has no unit of its own; the owning PersonalInfoLabResult's Unit applies.
        /// </summary>
        public double Value { get; set; }
    }
}
