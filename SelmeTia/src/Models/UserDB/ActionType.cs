namespace SelmeTia.Models.UserDB
{
    /// <summary>
    /// What an answer button of a push message does: open its link, or post the answer
    /// </summary>
    public enum ActionType
    {
        /// <summary>
        /// Browser is 0, so an unset value reads as Browser.
        /// </summary>
        Browser,
        Post
    }
}
