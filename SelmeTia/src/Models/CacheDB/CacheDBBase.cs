/*
 * Shared persistence for cache rows: every cache model reaches the cache SQLite connection through
 * DatabaseManager, and writes are serialized on its lock.
 */
using SelmeTia.Database;
using SQLite;

namespace SelmeTia.Models.CacheDB
{
    public abstract class CacheDBBase : GuidBase
    {
        internal static SQLiteConnection db => DatabaseManager.CacheDb;

        static object locker => DatabaseManager.CacheDbLocker;

        /// <summary>
        /// InsertOrReplace means that saving a row whose key already exists overwrites that row
        /// instead of failing.
        /// </summary>
        public virtual int Save()
        {
            lock (locker)
            {
                return db.InsertOrReplace(this);
            }
        }

        public virtual void Delete()
        {
            lock (locker)
            {
                db.Delete(this);
            }
        }
    }
}
