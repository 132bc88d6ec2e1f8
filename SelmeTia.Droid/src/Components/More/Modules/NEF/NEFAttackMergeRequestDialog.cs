/*
 * Asks whether existing NEF attack entries should be merged, in a yes/no alert built from the
 * nef_attack_merge_request layout. The answer goes to the callback given to the constructor: true
 * for yes, false for no. If the fragment has no callback, as when the parameterless constructor
 * was used, dismissal is requested when the dialog is created.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;

namespace SelmeTia.Droid.Components.More.Modules.NEF
{
    public class NEFAttackMergeRequestDialog : DialogFragment
    {
        /// <summary>
        /// Receives the user's answer: true when "yes" is pressed, false when "no" is pressed.
        /// </summary>
        public delegate void MergeExistingEntries(bool merge);
        private MergeExistingEntries fragmentCallback;

        public NEFAttackMergeRequestDialog()
        {
        }

        public NEFAttackMergeRequestDialog(MergeExistingEntries fragmentCallback)
        {
            this.fragmentCallback = fragmentCallback;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // Without a callback there is nowhere to deliver the answer. The state-loss variant
            // lets the dismissal run even after the host's state has been saved.
            if (fragmentCallback == null)
            {
                DismissAllowingStateLoss();
            }

            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
            // Inflated with a null root because the AlertDialog, not a parent view group, hosts
            // the custom view.
            var view = Activity.LayoutInflater.Inflate(Resource.Layout.nef_attack_merge_request, null);

            builder.SetTitle(Resource.String.nef_attackMergeRequestDialog_title);
            builder.SetView(view);

            builder.SetPositiveButton(Resource.String.all_yes, (senderAlert, args) =>
            {
                Logger.Log("merge nef attacks");
                fragmentCallback(true);
            });


            builder.SetNegativeButton(Resource.String.all_no, (senderAlert, args) =>
            {
                Logger.Log("don't merge nef attacks");
                fragmentCallback(false);
            });

            return builder.Create();
        }
    }
}
