using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Views;
using Android.Net;

namespace SelmeTia.Droid.Components.Generic.Interface
{
    /// <summary>
    /// Navigates up to the parent activity declared for the given activity.
    /// </summary>
    public class NavHelper
    {
        public static void ToParent(AppCompatActivity activity, Bundle bundle = null)
        {
            //https://developer.android.com/guide/components/tasks-and-back-stack#Hierarchy
            var intent = NavUtils.GetParentActivityIntent(activity);
            // The extras reach the parent activity through the up intent.
            if (bundle != null)
                intent.PutExtras(bundle);
            UpTo(activity, intent);
        }

        public static void ToParentWithPath(AppCompatActivity activity, string path)
        {
            // The path is appended as-is to a fixed base, so it must start with "/" to stay in the
            // path part of the URI.
            var uri = Android.Net.Uri.Parse("https://open.selmetia.example" + path);
            ToParent(activity, uri);
        }

        public static void ToParent(AppCompatActivity activity, Android.Net.Uri uri)
        {
            //https://developer.android.com/guide/components/tasks-and-back-stack#Hierarchy
            var intent = NavUtils.GetParentActivityIntent(activity);
            // The parent activity receives this URI as the intent's data.
            intent.SetData(uri);
            UpTo(activity, intent);
        }

        public static void UpTo(AppCompatActivity activity, Intent upIntent)
        {
            if (NavUtils.ShouldUpRecreateTask(activity, upIntent))
            {
                // This activity is NOT part of this app's task, so create a new task
                // when navigating up, with a synthesized back stack.
                Android.App.TaskStackBuilder.Create(activity)
                        // Add all of this activity's parents to the back stack
                        .AddNextIntentWithParentStack(upIntent)
                        // Navigate up to the closest parent
                        .StartActivities();
            }
            else
            {
                // This activity is part of this app's task, so simply
                // navigate up to the logical parent activity.
                NavUtils.NavigateUpTo(activity, upIntent);
            }

        }
    }
}
