namespace SelmeTia.ViewModels
{
    /// <summary>
    ///     A titled part of a screen holding its content.
    /// </summary>
    public class Section<T>
    {
        public string Title { get; set; }
        public T Content { get; set; }
        public string Footer { get; set; }
        public bool Hidden { get; set; }
    }
}
