/*
 * Keeps the on-device Firebase App Indexing index in step with app content. When the indexing
 * service broadcasts a refresh request, the receiver turns it into a queued job. That job builds
 * every entry supplied by the shared AppIndexingDelegate and pushes them all in one Update call.
 * SetDelegates wires the single-item Update and Remove into that delegate, so shared code can
 * change one entry without a full rebuild. Each entry passes through ContentToIndex, which drops
 * entries that have no name or fail to build.
 */
using Android.App;
using Android.Content;
using Firebase.AppIndexing;
using global::SelmeTia.Util;
using SelmeTia.Droid.Helpers;
using Android.Support.V4.App;
using System;
using System.Collections.Generic;

namespace SelmeTia.Droid.Services {
   
   [BroadcastReceiver(
        Enabled = true,
        Exported = true,
        Permission = "com.google.android.gms.permission.APPINDEXING"
    )]
   [IntentFilter(new string[] { "com.google.firebase.appindexing.UPDATE_INDEX" })]
   public class AppIndexingUpdateReceiver : BroadcastReceiver {
      public override void OnReceive(Context context, Intent intent) {
         // Only the update-index action queues work; a null intent or any other action is ignored.
         if(intent != null &&
             "com.google.firebase.appindexing.UPDATE_INDEX" == intent.Action) {
            AppIndexingUpdateService.EnqueueWork(context);
         }
      }
   }

   [Service(Permission = "android.permission.BIND_JOB_SERVICE")]
   public class AppIndexingUpdateService : Android.Support.V4.App.JobIntentService {
      public static void EnqueueWork(Context context) {
         Java.Lang.Class cls = Java.Lang.Class.FromType(typeof(AppIndexingUpdateService));
         // Work is queued under the fixed job id from Constants with an empty intent, because the
         // job rebuilds everything and needs no extras.
         EnqueueWork(
             context,
             new ComponentName(context, cls),
             Constants.JOB_ID_APP_INDEXING,
             new Intent()
         );
      }

      protected override void OnHandleWork(Intent intent) {
         List<IIndexable> indexable = new List<IIndexable>();

         List<AppIndexContent> content = AppIndexingDelegate.CreateAllIndexes();

         // Entries that ContentToIndex rejects are skipped, and Update is not called at all when
         // none are left.
         foreach(AppIndexContent entry in content) {
            IIndexable i = ContentToIndex(entry);
            if(i != null) {
               indexable.Add(i);
            }
         }

         if(indexable.Count > 0) {
            FirebaseAppIndex.Instance.Update(indexable.ToArray());
         }
      }

      /// <summary>
      /// This must run before shared code calls AppIndexingDelegate.Update or Remove, because those
      /// calls reach Firebase only once assigned here.
      /// </summary>
      public static void SetDelegates() {
         AppIndexingDelegate.Update = Update;
         AppIndexingDelegate.Remove = Remove;
      }

      public static void Update(AppIndexContent content) {
         FirebaseAppIndex.Instance.Update(ContentToIndex(content));
      }

      public static void Remove(string url) {
         FirebaseAppIndex.Instance.Remove(url);
      }

      private static IIndexable ContentToIndex(AppIndexContent content) {
         try {
            // Can be null when the external Alarm time is set, should not happen after detecting it
            if(content.Name == null) return null;

            IndexableBuilder indexer = new IndexableBuilder(content.Type);
            indexer.SetName(content.Name);
            indexer.SetDescription(content.Description);
            indexer.SetUrl(content.URL);

            // Every key-value pair in Values is copied onto the indexable as an extra property.
            foreach(var entry in content.Values) {
               indexer.Put(entry.Key, entry.Value);
            }

            indexer.SetMetadata(new IndexableMetadataBuilder().SetWorksOffline(true));

            return indexer.Build();
         } catch(Exception ex) {
            Logger.Log(LogLevel.ERROR, ex);
            return null; // nothing default
         }
      }
   }
}
