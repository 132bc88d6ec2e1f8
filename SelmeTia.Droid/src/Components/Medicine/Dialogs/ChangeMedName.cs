/*
 * Shows a single-field text dialog, optionally prefilled, and reports the result through a
 * callback. The caller's data is passed through unchanged: save sends the typed text, delete sends
 * null, and cancel sends nothing.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using SelmeTia.Models.UserDB;
using Java.Util;

namespace SelmeTia.Droid.Components.Medicine.Dialogs
{
    public class TextInputDialog : DialogFragment
    {
        private EditText txtContent;

        private Action<string, Dictionary<string, object>> callback;
        private Dictionary<string, Object> callbackData;
        private string initialText;

        public TextInputDialog()
        {
        }

        /// <summary>
        /// A fragment recreated by the system through the parameterless constructor has no
        /// callback, so it closes itself as soon as it starts.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();
            if (callback == null)
            {
                Dismiss();
            }
        }

        public TextInputDialog(Action<string, Dictionary<string, object>> action, string initial = null, Dictionary<string, Object> dictionary = null)
        {
            callback = action;
            callbackData = dictionary;
            initialText = initial;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // Use the Builder class for convenient dialog construction
            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(Activity);
            builder.SetTitle(Resource.String.enter_name);

            var view = Activity.LayoutInflater.Inflate(Resource.Layout.text_input, null);
            txtContent = view.FindViewById<EditText>(Resource.Id.edit_text);
            // A null initial text leaves the field at its layout default.
            if (initialText != null)
            {
                txtContent.Text = initialText;
            }

            builder.SetView(view);

            builder.SetPositiveButton(Resource.String.save, (senderAlert, args) => { this.callback(txtContent.Text, callbackData); });
            builder.SetNegativeButton(Resource.String.cancel, (senderAlert, args) => {  });
            // Sending null instead of the text is how the caller tells delete apart from save.
            builder.SetNeutralButton(Resource.String.delete, (senderAlert, args) => { this.callback(null, callbackData);});
            // Create the Dialog here
            return builder.Create();
        }

    }
}
