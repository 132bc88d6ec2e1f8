/*
 * Model keyed by a read-only string Id and typed by its child kind TChild.
 */
namespace SelmeTia.Models.UserDB
{
    public interface ILocalModel<TChild>
    {
        string Id { get; }
    }
}
