/*
 * Declares the IOrderHistoryItem interface, which has no members.
 */
namespace SelmeTia.Models.UserDB.Order
{
    public interface IOrderHistoryItem
    {
    }
}
