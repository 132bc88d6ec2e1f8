namespace SelmeTia.ViewModels.ViewModelItems
{
    public class Spacer
    {
        /// <summary>
        /// Weighted size according to available free space. 
        /// Note: will overwrite absoluteSpace if flexible spaces of different sizes are used. 
        /// Flexible spaces with a weight of 0 have no effect.
        /// </summary>
        public readonly int RelativeSpace;
        public readonly int AbsoluteSpace;

        /// <summary>
        /// Both sizes default to 0, and no bounds are checked on either value.
        /// </summary>
        public Spacer(int relative = 0, int absoluteSpace = 0)
        {
            RelativeSpace = relative;
            AbsoluteSpace = absoluteSpace;
        }
    }
}
