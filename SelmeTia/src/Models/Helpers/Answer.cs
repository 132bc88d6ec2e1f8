namespace SelmeTia
{
    namespace Models.Helpers
    {
        // An answer of a Question; nothing in the app reads its fields.
        public class Answer
        {
        }
    }
}
