/*
 * Manages the per-user SQLite files behind the Azure Mobile Services sync store and switches them
 * when the signed-in user changes. LoginIfNeeded resolves the user's guid from the API or the
 * access token and, on a guid change, has DatabaseManager.State disconnect and reconnect before
 * going online. ConnectDatabase and PreConnectLocalDatabase build file paths through
 * GetDatabaseName. That call also sets CurrentGuid and CurrentUserState, renames legacy and
 * "offline" files to the guid's names, and may call the API. ConnectionHelper is cached by the
 * first ConnectDatabase call with a helper, and DisconnectDatabase and GetUsers rely on it
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SelmeTia.Api;
using SelmeTia.DI;
using SelmeTia.Models.UserDB;
using SelmeTia.State.Account;
using Microsoft.WindowsAzure.MobileServices;
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using SQLite;

namespace SelmeTia.Database
{
  public static class DatabaseConnectionController
  {
    /// <summary>
    /// Guid whose files are in use, set by every GetDatabaseName call and by a successful login;
    /// null or empty means the files carry the "offline" name.
    /// </summary>
    private static string CurrentGuid;

    /// <summary>
    /// Allows one login at a time, so concurrent callers can't reconnect the databases twice for
    /// the same guid change.
    /// </summary>
    private static readonly SemaphoreSlim LoginSemaphore = new SemaphoreSlim(1, 1);

    private static IDatabaseConnectionHelper ConnectionHelper;

    public static UserState CurrentUserState { get; set; }

    public static MobileServiceUser User { get; private set; }
    
    /// <summary>
    /// Offline means no guid was found, OfflineWithGuid means files are named for a guid but login
    /// hasn't completed, and Online is set only by LoginIfNeeded.
    /// </summary>
    public enum UserState
    {
      Unknown,
      Offline,
      OfflineWithGuid,
      Online
    }
    
    public enum Database
    {
      Synched,
      Local
    }
    
    public static async Task LoginIfNeeded()
    {
      await LoginSemaphore.WaitAsync().ConfigureAwait(false);
      try
      {
        ICurrentApiUser currentUser = Container.Resolve<ICurrentApiUser>();
        // A null token counts as expired through "?? true", so an Online state with no token still
        // retries login.
        if (CurrentUserState == UserState.Online && !(currentUser.UserAccessToken?.IsExpired ?? true))
        {
          return;
        }
        try
        {
          string user_guid;
          // The account API is preferred; the guid stored in the token is used only while that
          // token is still valid, otherwise the API error is rethrown to the outer catch.
          try
          {
            var (accountInfo,_) = await MedApi.GetAccountInfo();
            user_guid = accountInfo.Guid;
          }
          catch(Exception e)
          {
            if (currentUser.UserAccessToken == null || currentUser.UserAccessToken.IsExpired)
            {
              throw e;
            }

            user_guid = MedApi.GetUserGuidFromAccessToken();
          }
          
          if (CurrentGuid != user_guid) // change profile
          {
            AccountState.Current.UserGuid = user_guid;
            // Only OfflineWithGuid and Online have open per-guid files to swap; in Unknown or
            // Offline the next connect picks up the new guid from AccountState.
            if (CurrentUserState != UserState.Offline && CurrentUserState != UserState.Unknown)
            {
              await Task.Run(() =>
              {
                DatabaseManager.State.DisconnectDatabase();
                DatabaseManager.State.ConnectDatabase();
              });
            }
          }

          CurrentGuid = user_guid;
          User = new MobileServiceUser(user_guid)
          {
            MobileServiceAuthenticationToken = currentUser.UserAccessToken.Token
          };
          DatabaseManager.State.SetUser(User);
          DatabaseManager.State.GoOnline();
          CurrentUserState = UserState.Online;
        }
        catch
        {
          Logger.Log("Failed to login as " + CurrentGuid);
        }
      }
      finally
      {
        LoginSemaphore.Release();
      }
    }

    public static async Task DeleteDatabase()
    {
      var helper = ConnectionHelper;
      if (helper != null)
      {
        string synchedName = await GetDatabaseName(helper, Database.Synched);
        string newDbPath = GetNewDbPath(synchedName, helper);
        
        string localName = await GetDatabaseName(helper, Database.Local);
        string localDbPath = GetNewDbPath(localName, helper);
      }
    }

    /// <summary>
    /// Disposes the client and both stores and then clears the references, so a later
    /// ConnectDatabase or PreConnectLocalDatabase opens fresh connections.
    /// </summary>
    public static void DisconnectDatabase()
    {
      DatabaseManager.Client?.Dispose();
      DatabaseManager.Client = null;
      
      DatabaseManager.UserDb?.Dispose();
      LocalDefaults.ClearCache();
      DatabaseManager.UserDb = null;
      
      DatabaseManager.SyncedUserDb?.Dispose();
      DatabaseManager.SyncedUserDb = null;
      
      // Once the files are closed, any "offline" files made while disconnected are renamed to the
      // current guid's names.
      if (!CurrentGuid.IsNullOrEmpty())
      {
        MoveOfflineDb(GetNewDbName(CurrentGuid, Database.Local), Database.Local, ConnectionHelper);
        MoveOfflineDb(GetNewDbName(CurrentGuid, Database.Synched), Database.Synched, ConnectionHelper);
      }
    }

    public static void PreConnectLocalDatabase(IDatabaseConnectionHelper helper)
    {
        // Before migration the pre-0.31 User.sqlite serves as the local database; afterwards the
        // per-guid local file is used.
        string localDbPath = GetOldDbPath("User.sqlite", helper);
        if (!helper.DidMigrateToAzure && File.Exists(localDbPath))
        {
            SQLiteConnection localDbConnection = new SQLiteConnection(localDbPath, true);

            DatabaseManager.UserDb?.Dispose();
            DatabaseManager.UserDb = null;
            DatabaseManager.UserDb = localDbConnection;

            LocalDefaults.ClearCache();
        }
        else
        {
          // With online false, GetDatabaseName never reaches its await, so .Result returns without
          // waiting on the network.
          var dbName = GetDatabaseName(helper, Database.Local, false).Result;
          var newDbPath = GetNewDbPath(dbName, helper);
          
          DatabaseManager.UserDb?.Dispose();
          DatabaseManager.UserDb = null;
          DatabaseManager.UserDb = new SQLiteConnection(newDbPath, true);

          LocalDefaults.ClearCache();

          // The synched file is removed here before ConnectDatabase opens it, and the flags are
          // reset so the app treats the store as uninitialised.
          if (LocalDefaults.Instance.SynchedDatabaseNeedsDeletion)
          {
            var synchDbName = GetDatabaseName(helper, Database.Synched, false).Result;
            string synchedDbPath = GetNewDbPath(synchDbName, helper);
            if (File.Exists(synchedDbPath))
            {
              File.Delete(synchedDbPath);
            }
            
            LocalDefaults.Instance.SynchedDatabaseNeedsDeletion = false;
            LocalDefaults.Instance.IsInitialised = false;
            LocalDefaults.Instance.IsLocked = false;
            LocalDefaults.Instance.Save();
          }
        }
    }

    public static async Task<(MobileServiceSQLiteStore, MobileServiceClient)> ConnectDatabase(IDatabaseConnectionHelper helper)
    {
      // A non-null helper replaces the cached one, and a null argument falls back to it; with
      // neither set the call throws.
      if (helper != null)
      {
        ConnectionHelper = helper;
      }
      else
      {
        helper = ConnectionHelper;
      }
      
      if (helper == null) throw new ArgumentNullException(nameof(helper));

      helper.InitCurrentPlatform();
      // While Offline the API isn't queried for a guid, so the "offline" file names are kept.
      var dbName = CurrentUserState == UserState.Offline ? 
                           await GetDatabaseName(helper, Database.Synched, false) : 
                           await GetDatabaseName(helper, Database.Synched);
      string syncDbPath = GetNewDbPath(dbName, helper);
      string localDbPath =
        GetNewDbPath(await GetDatabaseName(helper, Database.Local, 
                                   CurrentUserState == UserState.Offline ? false : true), helper);
      // This connection only sets WAL, journal mode and indexes on the sync file, and it is
      // disposed before returning; MobileServiceSQLiteStore opens the file itself.
      var syncDbConnection = new SQLiteConnection(syncDbPath);
      syncDbConnection.EnableWriteAheadLogging();
      DatabaseManager.SetJournalMode(syncDbConnection);
      
      DatabaseManager.Client = new MobileServiceClient(AppVersionConstants.AzureMobileAppUri);
      DatabaseManager.SyncedUserDb = new MobileServiceSQLiteStore(syncDbPath);

      DatabaseManager.CreateIndexes(syncDbConnection);
      
      // A UserDb already opened by PreConnectLocalDatabase is kept.
      if (DatabaseManager.UserDb == null)
      {
        DatabaseManager.UserDb = new SQLiteConnection(localDbPath, true);
        DatabaseManager.SetJournalMode(DatabaseManager.UserDb);
      }

      // Old data is migrated at most once per helper, because DidMigrateToAzure is set afterwards
      // even when no old file exists.
      if (!helper.DidMigrateToAzure)
      {
        var oldDbPath = GetOldDbPath("User.sqlite", helper);
        if (File.Exists(oldDbPath))
        {
          using (SQLiteConnection oldConnection = new SQLiteConnection(oldDbPath))
          {
            oldConnection.EnableWriteAheadLogging();
            await CloudSyncMigration.AzureMigration.Migrate(oldConnection);
          }

          LocalDefaults.Instance.IsInitialised = true;
          LocalDefaults.Instance.SaveWithoutChildren();

          // After migration the store and client are rebuilt on the same path so they see the
          // migrated data.
          DatabaseManager.SyncedUserDb?.Dispose();
          
          DatabaseManager.Client?.Dispose();
          DatabaseManager.Client = new MobileServiceClient(AppVersionConstants.AzureMobileAppUri);
          DatabaseManager.SyncedUserDb = new MobileServiceSQLiteStore(syncDbPath);
        }
      }

      helper.DidMigrateToAzure = true;

      syncDbConnection.Dispose();
      
      return (DatabaseManager.SyncedUserDb, DatabaseManager.Client);
    }

    /// <summary>
    /// Besides naming the file, this sets CurrentGuid, upgrades Unknown or Offline to
    /// OfflineWithGuid when a guid exists, and renames older or "offline" files to the guid's
    /// names. For example, guid "abc" with Local gives "User_abc_local.sqlite"; with no guid the
    /// state becomes Offline and the name is "User_offline_local.sqlite".
    /// </summary>
    private static async Task<string> GetDatabaseName(IDatabaseConnectionHelper helper, Database database, bool online = true)
    {
      string guid = AccountState.Current.UserGuid;
      // The API is queried only when no guid is stored and online is true; a failed call leaves
      // the guid empty.
      if (guid.IsNullOrEmpty() && online)
      {
        try
        {
          var (accountInfo, _) = await MedApi.GetAccountInfo();
          guid = accountInfo.Guid;
          if(!guid.IsNullOrEmpty())
            AccountState.Current.UserGuid = guid;
        }
        catch (Exception)
        {
        }
      }
      CurrentGuid = guid;

      if (!guid.IsNullOrEmpty())
      {
        MoveOldSyncDbVersions(guid, helper);

        var newName = GetNewDbName(guid, database);
        MoveOfflineDb(newName,database, helper);

        if (CurrentUserState == UserState.Unknown || CurrentUserState == UserState.Offline)
        {
          CurrentUserState = UserState.OfflineWithGuid;
        }

        return newName;
      }

      CurrentUserState = UserState.Offline;
      return GetNewDbName("offline", database);
    }

    private static string GetNewDbName(string userGuid, Database database)
    {
      var db = "";
      switch (database)
      {
        case Database.Synched:
          db = "synched";
          break;
        case Database.Local:
          db = "local";
          break;
      }
      return "User_" + userGuid + "_" + db + ".sqlite";
    }

    private static string GetUserGuidFromFileName(string fileName)
    {
      // For "User_abc_synched.sqlite" the split gives "User", "abc" and "synched.sqlite", so index
      // 1 yields "abc"; a guid containing '_' would be cut at its first underscore.
      return Path.GetFileName(fileName).Split('_')[1];
    }

    private static List<string> FillWithUsers(string folderPath)
    {
      List<string> users = new List<string>();
      // Creating the folder first keeps EnumerateFiles from failing when it doesn't exist yet.
      Directory.CreateDirectory(folderPath);
      foreach (var file in Directory.EnumerateFiles(folderPath))
      {
        // Each user is counted once, by their synched file.
        if (file.EndsWith("synched.sqlite", StringComparison.InvariantCulture))
        {
          users.Add(GetUserGuidFromFileName(file));
        }
      }

      return users;
    }
    
    /// <summary>
    /// Scans the base folder and its Alpha and Beta subfolders separately, matching where
    /// GetNewDbPath puts files for each API version.
    /// </summary>
    public static (List<string> users, List<string> usersInAlpha, List<string> usersInBeta) GetUsers()
    {
      var connectionHelper = ConnectionHelper;
      string dir = connectionHelper.DatabaseFolderPath;
      string alphaDir = Path.Combine(dir, "Alpha");
      string betaDir = Path.Combine(dir, "Beta");

      var users = FillWithUsers(dir);
      var alphaUsers = FillWithUsers(alphaDir);
      var betaUsers = FillWithUsers(betaDir);

      return (users,alphaUsers,betaUsers);
    }

    private static string GetNewDbPath(string databaseName, IDatabaseConnectionHelper helper)
    {
      string dir = helper.DatabaseFolderPath;
      // Alpha and Beta builds keep their databases in their own subfolders, so their files don't
      // mix with those of other builds.
      if (AppVersionConstants.CurrentAppApiVersion == ApiVersion.Alpha) dir = Path.Combine(dir, "Alpha");
      if (AppVersionConstants.CurrentAppApiVersion == ApiVersion.Beta) dir = Path.Combine(dir, "Beta");

      Directory.CreateDirectory(dir);
      return Path.Combine(dir, databaseName);
    }

    private static string GetOldDbPath(string databaseName, IDatabaseConnectionHelper helper)
    {
      var dir = helper.Pre0_31DatabaseFolderPath;

      Directory.CreateDirectory(dir);
      return Path.Combine(dir, databaseName);
    }
    
    /// <summary>
    /// Converts the single pre-0.26 file "User_&lt;guid&gt;.sqlite": a copy becomes the local
    /// database, overwriting any existing one, and the file itself replaces the synched database.
    /// </summary>
    private static void MoveOldSyncDbVersions(string userGuid, IDatabaseConnectionHelper helper)
    {
      string pre_0_26_synchedDbPath = GetNewDbPath("User_" + userGuid + ".sqlite", helper);
      if (File.Exists(pre_0_26_synchedDbPath))
      {
        var synchName = GetNewDbName(userGuid, Database.Synched);
        var localName = GetNewDbName(userGuid, Database.Local);
        string synchedDbPath = GetNewDbPath(synchName, helper);

        string localDbPath = GetNewDbPath(localName, helper);
        File.Copy(pre_0_26_synchedDbPath, localDbPath, true); // copy over the synched database to act as the local one
        if (File.Exists(synchedDbPath))
        {
          File.Delete(synchedDbPath);
        }

        File.Move(pre_0_26_synchedDbPath, synchedDbPath);
      }
    }

    /// <summary>
    /// Renames the database file and its SQLite side files from the "offline" name to the given
    /// name, so data written before a guid was known moves to that user.
    /// </summary>
    private static void MoveOfflineDb(string newDatabaseName, Database database, IDatabaseConnectionHelper helper)
    {
      string offlineName = GetNewDbPath(GetNewDbName("offline", database), helper);
      if (File.Exists(offlineName))
      {
        try
        {
          File.Move(offlineName, GetNewDbPath(newDatabaseName, helper));
          // A missing rollback journal is expected in WAL mode, so a failed move of it is ignored.
          try
          {
            File.Move(offlineName + "-journal", GetNewDbPath(newDatabaseName, helper) + "-journal");
          }
          catch
          {
          }
          File.Move(offlineName + "-shm", GetNewDbPath(newDatabaseName, helper) + "-shm");
          File.Move(offlineName + "-wal", GetNewDbPath(newDatabaseName, helper) + "-wal");
        }
        catch (IOException e)
        {
          // When target files already exist, the offline copies are deleted, and each delete is
          // attempted even if an earlier one failed.
          if (e.Message?.Contains("ERROR_ALREADY_EXISTS") == true)
          {
            try
            {
              File.Delete(offlineName);
            }
            catch (Exception)
            {
            }

            try
            {
              File.Delete(offlineName + "-shm");
            }
            catch (Exception)
            {
            }

            try
            {
              File.Delete(offlineName + "-wal");
            }
            catch (Exception)
            {
            }
          }

          Logger.Log(e);
        }
      }
    }
  }
}
