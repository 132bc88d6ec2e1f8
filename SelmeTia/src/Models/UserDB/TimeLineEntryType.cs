namespace SelmeTia.Models.UserDB
{
    // The upper-case names and Event_Epilepsie are the Android app's names of the same entries.
    public enum TimeLineEntryType
    {
        Appointment,
        Happening,
        AdverseEffect,
        Note,
        NEF_Attack,
        Legacy,
        Medication,
        BLOODPRESSURE,
        HEARTRATE,
        COUGH,
        SYMPTOM,
        MOOD,
        /// <summary>
        /// These aliases add no values. Any new member must go above them, or it would take the
        /// value after NEF_Attack, which is Legacy's.
        /// </summary>
        NEF_ATTACK = NEF_Attack,
        Event_Epilepsie = NEF_Attack
    }
}
