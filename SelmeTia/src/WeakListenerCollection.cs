using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SelmeTia
{
    /// <summary>
    ///     Listeners held by weak references, so a screen that listens does not stay alive because of it.
    ///     Add and remove them with += and -=.
    /// </summary>
    public class WeakListenerCollection<T> where T : class
    {
        private readonly List<WeakReference<T>> _listeners = new List<WeakReference<T>>();

        public static WeakListenerCollection<T> operator +(WeakListenerCollection<T> collection, T listener)
        {
            lock (collection._listeners)
            {
                // A listener that is already alive is not added again, so each one is notified
                // once.
                if (!collection.Alive().Contains(listener))
                    collection._listeners.Add(new WeakReference<T>(listener));
            }
            return collection;
        }

        public static WeakListenerCollection<T> operator -(WeakListenerCollection<T> collection, T listener)
        {
            lock (collection._listeners)
            {
                // Also drops every reference whose target has been collected.
                collection._listeners.RemoveAll(r => !r.TryGetTarget(out var target) || target == listener);
            }
            return collection;
        }

        public void NotifiyListeners(Action<T> action)
        {
            List<T> listeners;
            // The copy is taken under the lock and the actions run outside it. A listener may then
            // add or remove listeners while it is notified without changing the list being walked.
            lock (_listeners)
            {
                listeners = Alive();
            }
            foreach (var listener in listeners)
            {
                action(listener);
            }
        }

        /// <summary>
        ///     Asks the listener that was added first; false when nobody listens.
        /// </summary>
        public Task<bool> RequestFromFirstListener(Func<T, Task<bool>> request)
        {
            T first;
            lock (_listeners)
            {
                // The oldest listener still alive, in the order added; collected ones are skipped.
                first = Alive().FirstOrDefault();
            }
            // With no listener alive, request is never called.
            return first == null ? Task.FromResult(false) : request(first);
        }

        // The listeners still alive; forgets the collected ones.
        private List<T> Alive()
        {
            // Changes the list, so every caller holds the lock on _listeners.
            _listeners.RemoveAll(r => !r.TryGetTarget(out _));
            // A target can be collected between the two passes; those come back null and are
            // dropped here.
            return _listeners.Select(r => r.TryGetTarget(out var target) ? target : null).Where(l => l != null).ToList();
        }
    }
}
