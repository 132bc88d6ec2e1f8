/*
 * Holds forum link and email constants, compiled into each caller as literals.
 */
namespace SelmeTia.Util
{
    public static class UriConstants
    {
        public const string SelmeTiaForum = "http://forum.healthapp.example";
        public const string SelmeTiaForumEmailAddress = "forum@healthapp.example";
    }
}
