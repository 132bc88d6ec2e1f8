/*
 * Pairs one weekday with the amount for that day. The parameterless constructor leaves Day at its
 * default and Amount at 0.
 */
using SelmeTia.Models.UserDB;

namespace SelmeTia
{
    namespace Models.Helpers
    {
        public class ProductDayAmount
        {
            public Day Day;
            public float Amount;

            public ProductDayAmount()
            { }

            public ProductDayAmount(Day day, float amount)
            {
                Day = day;
                Amount = amount;
            }
        }
    }
}
