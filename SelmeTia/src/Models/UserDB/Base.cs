/*
 * Generic base for user-database models: an auto-increment integer ID as primary key, static query
 * helpers, and instance save, delete and child loading through SQLite-Net Extensions on
 * DatabaseManager.UserDb. Save, SaveWithoutChildren and Delete run under the shared user-database
 * lock, while the reads and child loading shown here don't take it. Whether a row is new is
 * decided solely by ID being zero, so an object with a nonzero ID is always updated, never
 * inserted.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using SQLiteNetExtensions.Extensions;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using Newtonsoft.Json;
using SelmeTia.Database;

namespace SelmeTia.Models.UserDB
{
    public class Base<T> where T : class, new()
    {
        [PrimaryKey]
        [AutoIncrement]
        [JsonIgnore]
        public int ID { get; set; }

        /// <summary>
        /// Per-instance flag that makes child loading query the database once. It is not reset when
        /// the children change in the database, so pass forceReload or force to read them again.
        /// </summary>
        private bool ChildsLoaded = false;

        /// <summary>
        /// Row type for the raw ID queries; sqlite-net maps the single selected ID column onto its
        /// property.
        /// </summary>
        private class IDHolder
        {
            public int ID { get; set; }

            public override string ToString()
            {
                return ID.ToString();
            }

            public static implicit operator int(IDHolder holder)
            {
                return holder.ID;
            }

            public static implicit operator IDHolder(int id)
            {
                return new IDHolder()
                {
                    ID = id
                };
            }
        }

        internal static SQLiteConnection db => DatabaseManager.UserDb;

        static object locker => DatabaseManager.UserDbLocker;

        public static SQLite.TableQuery<T> TableQuery => db.Table<T>();

        public static SQLite.TableQuery<T> Where(Expression<Func<T, bool>> expr)
        {
            return TableQuery.Where(expr);
        }

        public virtual int Save()
        {
            lock (locker)
            {
                // After an insert, sqlite-net writes the new auto-increment key back into ID, so
                // both branches return the row's key.
                if (this.ID != 0)
                {
                    db.UpdateWithChildren(this);

                    return this.ID;
                }
                else
                {
                    // Non-recursive, so related objects themselves are not inserted by this call.
                    db.InsertWithChildren(this, recursive: false);

                    return this.ID;
                }
            }
        }

        /// <summary>
        /// A plain insert or update that ignores relationship attributes, with the same
        /// new-versus-existing rule as Save.
        /// </summary>
        public virtual int SaveWithoutChildren()
        {
            lock (locker)
            {
                if (this.ID != 0)
                {
                    db.Update(this);
                    return this.ID;
                }
                else
                {
                    db.Insert(this);
                    return this.ID;
                }
            }
        }

        public virtual void Delete()
        {
            lock (locker)
            {
                db.Delete(this);
            }
        }

        /// <summary>
        /// Returns without doing anything for an object that was never saved (ID 0), because it has
        /// no key to load relations for.
        /// </summary>
        public void GetChild(Expression<Func<T, object>> expression)
        {
            if (ID == 0)
            {
                return;
            }

            db.GetChild(this as T, expression);
        }

        /// <summary>
        /// Skips unsaved objects and is non-recursive by default. It shares ChildsLoaded with
        /// GetChildren, so after a non-recursive LoadChildren, a later GetChildren() without force
        /// does nothing and deeper levels stay unloaded.
        /// </summary>
        public virtual void LoadChildren(bool recursive = false, bool forceReload = false)
        {
            if (ID != 0 && (!ChildsLoaded || forceReload))
            {
                db.GetChildren(this, recursive);

                ChildsLoaded = true;
            }
        }

        /// <summary>
        /// Always recursive and doesn't check ID, unlike LoadChildren.
        /// </summary>
        public void GetChildren(bool force = false)
        {
            if (!ChildsLoaded || force)
            {
                db.GetChildren(this, true);

                ChildsLoaded = true;
            }
        }

        /// <summary>
        /// sqlite-net Get throws InvalidOperationException when no row has the key; catching it
        /// here makes a missing ID return null.
        /// </summary>
        public static T Get(int ID)
        {
            try
            {
                return db.Get<T>(ID);
            }
            catch (System.InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>
        /// Materializes every row of the table in memory.
        /// </summary>
        public static List<T> GetAll()
        {
            return db.Table<T>().ToList();
        }

        /// <summary>
        /// Builds the SQL from the class name; for T = AuditLogEntry this gives SELECT ID FROM
        /// AuditLogEntry.
        /// </summary>
        public static IEnumerable<int> GetAllIDs()
        {
            return db.Query<IDHolder>("SELECT ID FROM " + typeof(T).Name).Select(h => h.ID);
        }

        /// <summary>
        /// queryExtension is appended verbatim after the table name, and args bind to its ?
        /// placeholders; for example, "WHERE Date &gt; ?" with one argument.
        /// </summary>
        public static IEnumerable<int> QueryIds(string queryExtension, params object[] args)
        {
            return db.Query<IDHolder>("SELECT ID FROM " + typeof(T).Name + " " + queryExtension, args).Select(h => h.ID);
        }
    }
}
