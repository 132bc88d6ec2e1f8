namespace SelmeTia.ViewModels.ViewModelItems
{
    public class Progress
    {
        public readonly double Total;
        public readonly double Step;
        public readonly ProgressType Type;
        public readonly SelmeTiaColor Color;

        /// <summary>
        /// Step as a share of Total, e.g. 3 of 4 gives 0.75. A Total of 0 gives infinity, or NaN
        /// for 0 of 0, since double division does not throw.
        /// </summary>
        public double Value => Step / Total;

        public enum ProgressType
        {
            Determinate,
            Indeterminate,
            /// <summary>
            /// Aliases of the two values above, so a switch sees only Determinate and
            /// Indeterminate.
            /// </summary>
            Fixed = Determinate,
            Progressive = Indeterminate
        }

        /// <summary>
        /// Determines whether or not the progress bar is determinate (showing a certain amount of progress) or indeterminate (indicating something happening but without a quantity).
        /// </summary>
        /// <param name="value">The progress to visualize. Must be a value between 0 and 1.</param>
        public Progress(ProgressType type, double value = 0, SelmeTiaColor color = SelmeTiaColor.Teal)
        {
            Type = type;
            // A Total of 1 makes Value equal to the given value.
            Total = 1d;
            Step = value;
            Color = color;
        }

        /// <summary>
        /// Determines whether or not the progress bar is determinate (showing a certain amount of progress) or indeterminate (indicating something happening but without a quantity).
        /// </summary>
        /// <param name="step">The progress to visualize.</param>
        public Progress(ProgressType type, double step, double total, SelmeTiaColor color = SelmeTiaColor.Teal)
        {
            Type = type;
            Step = step;
            Total = total;
            Color = color;
        }
    }
}
