/*
 * Pairs a title with a message text as two public fields.
 */
namespace SelmeTia.Util
{
    public struct TitleMessage
    {
        public string Title;
        public string Message;
    }
}
