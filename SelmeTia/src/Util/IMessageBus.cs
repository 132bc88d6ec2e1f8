/*
 * Type-keyed publish and subscribe: listeners register per MessageType subtype T, and Post<T>
 * carries no payload, only the type.
 */
namespace SelmeTia.Util
{
    public interface IMessageBus
    {
        void Post<T>() where T : MessageType;
        void Register<T>(IMessageBusListener<T> listener) where T : MessageType;
        void Remove<T>(IMessageBusListener<T> listener) where T : MessageType;
    }

    public interface IMessageBusListener<T> where T : MessageType
    {
        void Notify<T>();
    }
}
