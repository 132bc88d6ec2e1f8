/*
 * Whether an order status reads as Neutral (0), Positive or Negative.
 */
namespace SelmeTia
{
    namespace Models.Helpers
    {
        public enum OrderStatusState
        {
            Neutral,
            Positive,
            Negative
        }
    }
}
