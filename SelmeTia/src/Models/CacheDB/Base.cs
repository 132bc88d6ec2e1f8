/*
 * Static typed query helpers for cache row type T on the cache SQLite connection; reads here take
 * no lock.
 */
using System.Collections.Generic;
using System.Linq.Expressions;

namespace SelmeTia.Models.CacheDB
{
    public class Base<T> : CacheDBBase where T : class, new()
    {
        public static SQLite.TableQuery<T> TableQuery => db.Table<T>();
        public static SQLite.TableQuery<T> Where(Expression<System.Func<T, bool>> expr)
        {
            return TableQuery.Where(expr);
        }

        /// <summary>
        /// Looks up a row by its GUID primary key through sqlite-net Get.
        /// </summary>
        public static T Get(string guid)
        {
            return db.Get<T>(guid);
        }

        public static IEnumerable<T> GetAll()
        {
            return db.Table<T>();
        }
    }
}
