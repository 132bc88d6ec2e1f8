namespace SelmeTia.Models.UserDB
{
    // The upper-case names are the Android app's names of the same types.
    public enum NEF_Attack_MainType
    {
        Partial,
        General,
        Custom,
        /// <summary>
        /// The aliases share the values 0 to 2, so ToString on such a value may give either name.
        /// </summary>
        PARTIAL_TYPE = Partial,
        GENERAL_TYPE = General,
        CUSTOM = Custom
    }
}
