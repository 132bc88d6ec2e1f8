namespace SelmeTia.Models
{
    // None is the Android app's name of Unknown.
    public enum Gender
    {
        Unknown,
        Male,
        Female,
        /// <summary>
        /// A member added after None would get 1, Male's value; add new members before it.
        /// </summary>
        None = Unknown
    }
}
