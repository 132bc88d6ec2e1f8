/*
 * Provides the shared base for rows kept locally and synced through an Azure Mobile Services
 * offline sync table. Every static member resolves an IDatabaseService for the type's generic
 * arguments from the DI container and forwards to it, so statics such as TableName and Get are
 * separate for each closed type. Instances carry an Id, track whether they are inserted or
 * deleted, and load related objects through the ChildrenEnum values and the abstract LoadChild
 * hook. ToTableType copies an object down to its plain table type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using SelmeTia.Database;
using SelmeTia.DI;
using SelmeTia.Models.UserDB.Schedule;
using SelmeTia.Services;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Newtonsoft.Json;
using SQLite;

namespace SelmeTia.Models.UserDB
{
    /// <summary>
    /// Required for generic conversion (saving to base table)
    /// </summary>
    static class SynchedBaseStatics
    {
        /// <summary>
        /// This serializer skips null values and unknown members and handles dates as UTC, with the
        /// SelmeTia ISO date converter added.
        /// </summary>
        public static JsonSerializer JsonSerializer;
        static SynchedBaseStatics()
        {
            JsonSerializer = JsonSerializer.Create(new JsonSerializerSettings { 
                CheckAdditionalContent = false,                                 
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                DateTimeZoneHandling = DateTimeZoneHandling.Utc              
            });
            JsonSerializer.Converters.Add(new SelmeTiaIsoDateTimeConverter());
        }
    }

    /// <summary>
    /// ObjectType must extend TableType, TableType must have TableType, Child Generics + new()
    /// </summary>
    public abstract class SynchedBase<ObjectType, TableType, ChildrenEnum> : ISynchedTable
        where ObjectType : TableType where TableType : SynchedBase<ObjectType, TableType, ChildrenEnum>, new() where ChildrenEnum :

            struct, IComparable, IFormattable
    {
        #region Saving
        
        public TableType ToTableType()
        {
            // Private fields of base classes are not returned, so Id's auto-property backing field
            // in SynchedBase is skipped and is set in the initializer instead. For the same reason
            // _insterted and _wasDeleted are not copied, and fields that ObjectType adds are never
            // read.
            var fields = typeof(TableType).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var toRet = new TableType { Id = Id };

            foreach (var field in fields)
            {
                field.SetValue(toRet, field.GetValue(this));
            }

            return toRet;
        }

        #endregion

        #region Children

        [JsonProperty("id")]
        public string Id { get; set; }

        public void LoadChild(ChildrenEnum child)
        {
            // An object without an Id counts as unsaved, and the LoadChild overrides shown load
            // nothing for it.
            LoadChild(child, Id != null);
        }

        private static Array _children;

        /// <summary>
        /// The enum values are fetched once and cached; because the cache is static, each closed
        /// generic type has its own.
        /// </summary>
        private static Array Children => _children ?? (_children = Enum.GetValues(typeof(ChildrenEnum)));

        protected abstract void LoadChild(ChildrenEnum child, bool selfIsSaved);

        public void LoadChildren()
        {
            foreach (var child in Children)
            {
                LoadChild((ChildrenEnum)child);
            }
        }

        /// <summary>
        /// Each child is loaded except the listed ones, so an empty list loads all of them.
        /// </summary>
        public void LoadChildren(params ChildrenEnum[] excludedChildren)
        {
            foreach (var child in Children)
            {
                if (excludedChildren.Contains((ChildrenEnum)child))
                {
                    continue;
                }
                LoadChild((ChildrenEnum)child);
            }
        }

        #endregion

        #region Azure Mobile Data sync (offline)

        private bool? _insterted;

		[JsonIgnore]
		public bool Inserted
        {
            get
            {
                // Until it is set explicitly, an object counts as inserted whenever it has an Id.
                return _insterted ?? Id != null;
            }
            set
            {
                _insterted = value;
            }
        }
        
        private bool? _wasDeleted;

        [JsonIgnore]
        public bool WasDeleted { get { return _wasDeleted ?? false; }
            set { _wasDeleted = value; }
        }

        public void SetId()
        {
            if (Id == null)
            {
                // Inserted is set to false before the new Id exists, so it stays false despite the
                // Id. An existing Id is kept untouched.
                Inserted = false;
                Id = Guid.NewGuid().ToString();
            }
        }
        #endregion

        #region DB Specifics

		/// <summary>
		/// The repository is resolved from the container on every access and is not cached.
		/// </summary>
		public static IDatabaseService<ObjectType,TableType,ChildrenEnum> Repo => DI.Container.Resolve<IDatabaseService<ObjectType,TableType,ChildrenEnum>>();

		/// <summary>
		/// The setter writes into the resolved repository, which is how table types such as
		/// ProductAmountTable name their table in their static constructors.
		/// </summary>
		public static string TableName { get { return Repo.TableName; } set { Repo.TableName = value; } }

		public static int TotalCount => Repo.TotalCount;

		public static IMobileServiceSyncTable<ObjectType> Table => Repo.Table;

        #region CRUD Functions

        public static ObjectType Get(string id)
		{
			return Repo.Get(id);
		}

		public static async Task<ObjectType> GetAsync(string id)
		{
			return await Repo.GetAsync(id);
		}

		public static List<ObjectType> GetAll()
		{
			return Repo.GetAll();
		}

		public static IEnumerable<string> GetAllIDs()
		{
			return Repo.GetAllIDs();
		}

		public static List<ObjectType> GetWithIds(params string[] ids)
		{
			return Repo.GetWithIds(ids);
		}

		public static void DeleteAll()
		{
			Repo.DeleteAll();
		}

		public static void ClearCache()
		{
			Repo.ClearCache();
		}

		/// <summary>
		/// The method is virtual so subclasses can sync fields before saving, as ProductAmount does
		/// with its related ids.
		/// </summary>
		public virtual string Save()
		{
			return Repo.Save(this);
		}
              
		public virtual async Task<string> SaveAsync()
		{
			return await Repo.SaveAsync(this);
		}

		public virtual void Delete()
		{
		    Delete(false);
		}

        public virtual void Delete(bool skipRemoveFromCache)
        {
            Repo.Delete(this, skipRemoveFromCache);
        }
        #endregion

		#region Queries

		public static List<ObjectType> Query(string sql, params object[] parameterArray)
		{
			return Repo.Query(sql, parameterArray);
		}

		public static List<R> Query<R>(string sql, params object[] parameterArray)
		{
			return Repo.Query<R>(sql, parameterArray);
		}

		public static List<string> QueryIds(string queryExtension, params object[] args)
		{
			return Repo.QueryIds(queryExtension, args);
		}

		public static List<ObjectType> Where(string queryExtension, params object[] parameters)
		{
			return Repo.Where(queryExtension, parameters);
		}

		public static List<ObjectType> Where(System.Linq.Expressions.Expression<Func<ObjectType,bool>> predicate)
		{
			return Repo.Where(predicate);
		}

		#endregion

		public static ObjectType FirstOrDefault()
		{
			return Repo.FirstOrDefault();
		}

		public static ObjectType FirstOrDefault(string query, params object[] parameters)
		{
			return Repo.FirstOrDefault(query, parameters);
		}

		public static ObjectType FirstOrDefault(System.Linq.Expressions.Expression<Func<ObjectType, bool>> predicate)
		{
			return Repo.FirstOrDefault(predicate);
		}

		public static R ExecuteScalar<R>(string sql, params object[] parameterArray)
		{
			return Repo.ExecuteScalar<R>(sql, parameterArray);
		}

		/// <summary>
		/// failedTables is passed to the repository as given and is null by default.
		/// </summary>
		public static Task PullAsync(CancellationToken cancellationToken, List<string> failedTables = null)
		{
			return Repo.PullAsync(cancellationToken, failedTables);
		}

		#endregion
    }
}
