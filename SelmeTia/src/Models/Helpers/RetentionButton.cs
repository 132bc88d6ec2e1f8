/*
 * A titled button of a retention message, with its URI.
 */
namespace SelmeTia.Models.Helpers
{
    public class RetentionButton
    {
        public string Title { get; set; }
        public string URI { get; set; }
    }
}
