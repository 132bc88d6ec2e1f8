/*
 * Ready-made Margin values and builders for the item view models.
 */
namespace SelmeTia.ViewModels.ViewModelItems
{
    public static class Margins
    {
        /// <summary>
        /// Default is 16 on the left and right and 8 at the top and bottom.
        /// </summary>
        public static Margin Default = new Margin { Left = 16, Right = 16, Top = 8, Bottom = 8 };

        public static Margin All(int margin)
        {
            return new Margin { Left = margin, Right = margin, Top = margin, Bottom = margin };
        }

        /// <summary>
        /// Minimal is 4 at the top and bottom and 0 on the sides.
        /// </summary>
        public static Margin Minimal = new Margin { Top = 4, Bottom = 4 };

        /// <summary>
        /// Note: sets bottom and top to 0.
        /// </summary>
        public static Margin Sides(int margin = 16) => new Margin { Left = margin, Right = margin };

        public static Margin None = All(0);

        /// <summary>
        /// Unnamed sides are 0, so Only(top: 8) gives 8 above and nothing elsewhere.
        /// </summary>
        public static Margin Only(int left = 0, int top = 0, int right = 0, int bottom = 0) => 
            new Margin { Left = left, Right = right, Top = top, Bottom = bottom };
    }
}
