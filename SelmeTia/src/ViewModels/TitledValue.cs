/*
 * A value of any type paired with a title to show.
 */
namespace SelmeTia.ViewModels
{
    public class TitledValue<T>
    {
        public string Title { get; set; }
        public T Value { get; set; }
    }
}
