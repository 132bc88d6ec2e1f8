/*
 * Four integer margins, each zero in a default struct.
 */
namespace SelmeTia.ViewModels.ViewModelItems
{
    public struct Margin
    {
        public int Left;
        public int Right;
        public int Top;
        public int Bottom;
    }
}
