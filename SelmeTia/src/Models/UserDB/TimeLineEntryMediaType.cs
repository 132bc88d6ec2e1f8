namespace SelmeTia.Models.UserDB
{
    // PHOTO is the Android app's name of Image.
    public enum TimeLineEntryMediaType
    {
        Image,
        Audio,
        /// <summary>
        /// Same value as Image. A member added after this line would take Audio's value.
        /// </summary>
        PHOTO = Image
    }
}
