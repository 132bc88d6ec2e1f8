/*
 * Generic base for medicine-database records: every subclass works on the one connection and lock
 * object held by DatabaseManager. Save and Delete take that lock, while Get, GetAll and the query
 * helpers run without it. Get looks up by primary key, so the string passed must be the record's
 * key value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using SQLite;

using SelmeTia.Database;

namespace SelmeTia.Models.MedicineDB
{
    public class Base<T>
        where T : class, new()
    {
        internal static SQLiteConnection db
        {
            get { return DatabaseManager.MedicineDb; }
        }

        private static object locker
        {
            get { return DatabaseManager.MedicineDbLocker; }
        }

        public static TableQuery<T> TableQuery
        {
            get { return db.Table<T>(); }
        }

        public static TableQuery<T> Where(Expression<Func<T, bool>> expr)
        {
            return TableQuery.Where(expr);
        }

        /// <summary>
        /// InsertOrReplace goes by primary key, so saving a record whose key already exists
        /// overwrites that row; the row count from the connection is returned.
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

        public static T Get(string guid)
        {
            return db.Get<T>(guid);
        }

        /// <summary>
        /// Returns the table query itself, which runs again each time it is enumerated.
        /// </summary>
        public static IEnumerable<T> GetAll()
        {
            return db.Table<T>();
        }
    }
}
