/*
 * Shows an add-or-edit dialog for one illness entry and passes a shared dictionary back through a
 * callback. An existing PersonalInfoIllness comes in under the "illness" key. Otherwise a new one
 * is created and stored under that key for the caller to read. OK links the illness to the loaded
 * PersonalInfo, saves it, adds it to the record's Illnesses and saves the record. A "view" key
 * adds a Remove button that deletes the illness and sets "delete" = true.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using SelmeTia.Models.UserDB.PersonalInfo;

namespace SelmeTia.Droid.Components.MedicalFile.Dialogs
{
   public class IllnessInputDialog : DialogFragment
   {
      private EditText txtContent;

      private Action<Dictionary<string, object>> callback;
      private Dictionary<string, object> callbackData;

      public IllnessInputDialog()
      {
         this.callbackData = new Dictionary<string, object>();
      }

      /// <summary>
      /// When Android recreates the fragment through the parameterless constructor the callback is
      /// gone, so the dialog dismisses itself.
      /// </summary>
      public override void OnCreate(Bundle savedInstanceState)
      {
         base.OnCreate(savedInstanceState);

         if (this.callback == null)
            this.Dismiss();
      }

      public IllnessInputDialog(Action<Dictionary<string, object>> action, Dictionary<string, object> dictionary = null)
      {
         this.callback = action;

         if (dictionary == null)
            dictionary = new Dictionary<string, object>();

         this.callbackData = dictionary;
      }

      public override Dialog OnCreateDialog(Bundle savedInstanceState)
      {
         var builder = new AlertDialog.Builder(this.Activity);

         var view = this.Activity.LayoutInflater.Inflate(Resource.Layout.addHealthItem, null);

         this.txtContent = view.FindViewById<EditText>(Resource.Id.txtContent);

         PersonalInfoIllness illness = null;

         // A supplied illness fills the text field and gets the change title; a new one starts
         // empty.
         if (this.callbackData.ContainsKey("illness"))
         {
            builder.SetTitle(Resource.String.DIA_Illness_Change);

            illness = (PersonalInfoIllness)this.callbackData["illness"];
            this.txtContent.Text = illness.Description;
         }
         else
         {
            builder.SetTitle(Resource.String.DIA_Illness_Add);

            illness = new PersonalInfoIllness();
            this.callbackData["illness"] = illness;
         }

         builder.SetView(view);

         builder.SetPositiveButton(Resource.String.ok, (senderAlert, args) =>
         {
            PersonalInfo p = PersonalInfo.GetObject();
            p.LoadChildren();

            illness.Description = this.txtContent.Text;
            illness.PersonalInfo = p;
            illness.Save();

            // The illness is saved before it joins Illnesses, and the record is saved afterwards,
            // so both the illness and the record's list are stored.
            p.Illnesses.Add(illness);
            p.Save();

            if (callback != null)
               callback(this.callbackData);
         });

         builder.SetNegativeButton(Resource.String.dia_cancel, (senderAlert, args) =>
         {
            return;
         });
         if (callbackData.ContainsKey("view"))
         {
            builder.SetNeutralButton(this.Resources.GetString(Resource.String.DIA_Remove), (senderAlert, args) =>
            {
               illness.Delete();
               // Dictionary.Add throws if "delete" is already present, so a dictionary should
               // reach this button at most once.
               this.callbackData.Add("delete", true);
               callback(this.callbackData);
            });
         }
         return builder.Create();
      }
   }
}
