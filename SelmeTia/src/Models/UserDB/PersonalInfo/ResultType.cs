namespace SelmeTia.Models.UserDB.PersonalInfo
{
    // The lab value a PersonalInfoLabResult holds; Custom has its own name and unit.
    public enum ResultType
    {
        /// <summary>
        /// Custom is 0, the value of an unset field. Inserting members anywhere but the end shifts
        /// the numeric values of those after them.
        /// </summary>
        Custom,
        ALAT,
        ASAT,
        Carbamazepine,
        CholesterolTotal,
        Clobazam,
        Creatine,
        eGFR,
        Phenytoin,
        Phenobarbital,
        GGT,
        Glucose,
        GlucoseFasting,
        HbA1c,
        HDL,
        Hb,
        Levetiracetam,
        INR,
        Kalium,
        Lamotrigine,
        LDL,
        Natrium,
        MDRD,
        PSATotal,
        T4,
        TCHDLRatio,
        TSH,
        Triglycerides,
        ValproicAcid,
        VitamineD
    }
}
