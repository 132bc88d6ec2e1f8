namespace SelmeTia.Models.UserDB
{
    /// <summary>
    /// The place of an answer button of a push message in its notification
    /// </summary>
    public enum ActionPosition
    {
        /// <summary>
        /// Positive is 0, so an unset value reads as Positive.
        /// </summary>
        Positive,
        Negative,
        Neutral
    }
}
