/*
 * Base for SQLite-backed models that keeps one in-memory instance per row. A static dictionary for
 * each closed generic type maps ID to object, and every read path goes through Get, so repeated
 * lookups of an ID return the same object. Writes use the shared user connection under its global
 * lock, and inserts then register the new instance in the cache under a second lock. Bulk reads
 * fetch only IDs with raw SQL on the table named after T and resolve each through Get. Subclasses
 * supply LoadChild for each value of their children enum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using SQLite;

using SQLiteNetExtensions.Extensions;
using Newtonsoft.Json;

using SelmeTia.Database;

namespace SelmeTia.Models.UserDB
{
	public abstract class CachedBase<T, ChildrenEnum> where T : class, new()
		where ChildrenEnum : struct, IComparable, IFormattable
	{

		#region ID

		/// <summary>
		/// Zero means not yet inserted; Save, SaveWithoutChildren and LoadChild all branch on that,
		/// and AutoIncrement fills it on insert.
		/// </summary>
		[PrimaryKey, AutoIncrement, JsonIgnore]
		public int ID { get; set; }

		#endregion

		#region Database

		public bool IsInTransaction => db.IsInTransaction;

		public static void BeginTransaction() => db.BeginTransaction();
		public static void CommitTransaction() => db.Commit();

		public static R ExecuteScalar<R>(string query, params object[] args) => db.ExecuteScalar<R>(query, args);

		private static SQLiteConnection db => DatabaseManager.UserDb;
		private static object locker => DatabaseManager.UserDbLocker;

		#endregion

		#region Children

		protected abstract void LoadChild(ChildrenEnum child, bool selfIsSaved);
		public void LoadChild(ChildrenEnum child) { LoadChild(child, ID != 0); }

		private static Array _children;
		/// <summary>
		/// Enum values are read once per closed type; Enum.GetValues throws ArgumentException if
		/// ChildrenEnum is not an enum, and an empty enum makes LoadChildren do nothing.
		/// </summary>
		private static Array Children
		{
			get
			{
				if (_children == null)
					_children = Enum.GetValues(typeof(ChildrenEnum));
				return _children;
			}
		}

		public void LoadChildren()
		{
			foreach (ChildrenEnum child in Children)
				LoadChild(child);
		}


		public void LoadChildren(params ChildrenEnum[] excludedChildren)
		{
			foreach (ChildrenEnum child in Children)
				if (!excludedChildren.Contains(child))
					LoadChild(child);
		}

		#endregion

		#region Saving

		public virtual int Save() {
			lock (locker) {
				if (ID != 0) {
					db.UpdateWithChildren(this);
					return ID;
				}

				// The insert sets ID, so caching must follow it; if that ID is already cached, the
				// earlier instance stays in the cache. Locks are taken locker first, then
				// AddToCacheLock.
				lock (AddToCacheLock) {
					db.InsertWithChildren(this, recursive: false);
					AddToCache(ID, this as T);
				}

				return ID;
			}
		}

		public virtual int SaveWithoutChildren() {
			lock (locker) {
				if (ID != 0) {
					db.Update(this);
					return ID;
				}

				lock (AddToCacheLock) {
					db.Insert(this);
					AddToCache(ID, this as T);
				}
				return ID;
			}
		}
	
		#endregion

		#region Deletion
		public virtual void Delete() {
			lock (locker) {
				db.Delete(this);
				lock (AddToCacheLock)
					Cache.Remove(ID);
			}
		}
		#endregion

		#region Retrieval

		private static Dictionary<int, T> Cache = new Dictionary<int, T>();
		private static object AddToCacheLock = new object();
		public static T Get(int ID) {
			var cached = TryGetCached(ID);
			if (cached == null) {
				// A missing row makes db.Get throw InvalidOperationException, which becomes null.
				// AddToCache returns whichever instance was cached first, so two concurrent
				// loaders of one ID end up sharing it.
				try {
					var result = db.Get<T>(ID);
					return AddToCache(ID, result);
				}
				catch (InvalidOperationException ex) {
					return null;
				}
			}
			else
				return cached;
		}
		public static async Task<T> GetAsync(int ID) {
			var cached = TryGetCached(ID);
			if (cached == null)
				return await Task.Run(() => {
					try {
						var result = db.Get<T>(ID);
						return AddToCache(ID, result);
					}
					catch (InvalidOperationException ex) {
						return null;
					}
				});
			else
				return cached;
		}

		private static T TryGetCached(int ID) {
			lock (AddToCacheLock) {
				T item;
				return Cache.TryGetValue(ID, out item) ? item : null;
			}
		}

		private static T AddToCache(int ID, T item) {
			lock (AddToCacheLock) {
				if (!Cache.ContainsKey(ID)) {
					Cache.Add(ID, item);
					return item;
				}
				else
					return Cache[ID];
			}
		}

		public static List<T> GetAll() {
			return GetWithIds(GetAllIDs().ToArray());
		}

		public static int TotalCount => db.ExecuteScalar<int>("select count(id) from " + typeof(T).Name);
		/// <summary>
		/// queryExtension is appended verbatim after a space, e.g. "where Seen = ?" with args bound
		/// to the placeholders.
		/// </summary>
		public static int CountWithQuery(string queryExtension, params object[] args) => db.ExecuteScalar<int>("select count(id) from " + typeof(T).Name + " " + queryExtension, args);

		public static List<T> GetAllWithQuery(string queryExtension, params object[] args) {
			return GetWithIds(QueryIds(queryExtension, args).ToArray());
		}

		/// <summary>
		/// IDs with no row are skipped, so the list can be shorter than ids; order follows ids.
		/// </summary>
		public static List<T> GetWithIds(params int[] ids) {
			List<T> list = new List<T>(ids.Length);
			for (int i = 0; i < ids.Length; i++) {
				int ID = ids[i];
				var x = Get(ID);
				if (x !=null)
					list.Add(x);
			}
			return list;
		}

		public static IEnumerable<int> GetAllIDs()
		{
			var idList = db.Query<IDHolder>("SELECT ID FROM " + typeof(T).Name);
			return idList.Select(h => h.ID);
		}

		public static IEnumerable<int> QueryIds(string queryExtension, params object[] args)
		{
			var idList = db.Query<IDHolder>("SELECT ID FROM " + typeof(T).Name + " " + queryExtension, args);
			return idList.Select(h => h.ID);
		}

		#endregion

	}

	/// <summary>
	/// Row shape for ID-only queries; the implicit conversions let it stand in for a plain int.
	/// </summary>
	class IDHolder
	{
		public int ID { get; set; }
		public override string ToString() => ID.ToString();
		public static implicit operator int(IDHolder holder) => holder.ID;
		public static implicit operator IDHolder(int id) => new IDHolder { ID = id };
	}
}
