/*
 * Delivers parameterless messages, typed by MessageType subclasses, to listeners kept in one list;
 * Post<T> casts each listener to IMessageBusListener<T> and notifies only those that implement it.
 */
using System.Collections.Generic;
using SelmeTia.DI;
using SelmeTia.State.App;

namespace SelmeTia.Util
{
	public class MessageBus : IMessageBus
	{
		public static IMessageBus Instance => Container.Resolve<IMessageBus>();

		private readonly List<object> _listeners = new List<object>();

		public void Post<T>()
			where T : MessageType
		{
			// Notify must not call Register or Remove on this bus, because changing the list
			// during the foreach throws InvalidOperationException.
			foreach (var listener in _listeners)
			{
				(listener as IMessageBusListener<T>)?.Notify<T>();
			}
		}

		public void Register<T>(IMessageBusListener<T> listener)
			where T : MessageType
		{
			if (!_listeners.Contains(listener))
			{
				_listeners.Add(listener);
			}
		}

		public void Remove<T>(IMessageBusListener<T> listener)
			where T : MessageType
		{
			if (_listeners.Contains(listener))
			{
				_listeners.Remove(listener);
			}
		}
	}
}
