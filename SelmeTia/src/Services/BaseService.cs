/*
 * Gives each concrete T one lazily created, process-wide instance, built on first access to
 * Instance under a lock so concurrent first callers share the same object.
 */
namespace SelmeTia.Services
{
    public abstract class BaseService<T> where T : new()
    {
        private static readonly object InstanceLock = new object();
        private static T _instance;
        public static T Instance {
            get
            {
                lock (InstanceLock)
                {
                    if (_instance == null)
                    {
                        _instance = new T();
                    }

                    return _instance;
                }
            }
        }
    }
}
