/*
 * Shows an add-or-edit dialog for one allergy entry and reports the result through a callback that
 * receives a shared dictionary. The caller passes an existing PersonalInfoAllergy under the
 * "allergy" key to edit it. Otherwise a new one is created and stored under that key, so the
 * callback can read it. OK saves the typed description. A Remove button, shown only when the
 * dictionary has a "view" key, deletes the entry and adds "delete" = true before calling back.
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
   public class AllergyInputDialog : DialogFragment
   {
      private EditText txtContent;
      private Action<Dictionary<string, object>> callback;
      private Dictionary<string, object> callbackData;

      public AllergyInputDialog()
      {
         this.callbackData = new Dictionary<string, object>();
      }

      /// <summary>
      /// When Android recreates the fragment through the parameterless constructor, the callback is
      /// lost. The dialog then closes itself rather than offering buttons that would call a null
      /// callback.
      /// </summary>
      public override void OnCreate(Bundle savedInstanceState)
      {
         base.OnCreate(savedInstanceState);

         if (this.callback == null)
            this.Dismiss();
      }

      public AllergyInputDialog(Action<Dictionary<string, object>> action, Dictionary<string, object> dictionary = null)
      {
         this.callback = action;

         if (dictionary == null)
            dictionary = new Dictionary<string, object>();

         this.callbackData = dictionary;
      }

      public override Dialog OnCreateDialog(Bundle savedInstanceState)
      {
         var builder = new AlertDialog.Builder(this.Activity);
         PersonalInfoAllergy allergy = null;

         var view = this.Activity.LayoutInflater.Inflate(Resource.Layout.addHealthItem, null);

         this.txtContent = view.FindViewById<EditText>(Resource.Id.txtContent);

         // An allergy supplied by the caller fills the text field and gets the change title; a new
         // one starts empty.
         if (this.callbackData.ContainsKey("allergy"))
         {
            builder.SetTitle(Resource.String.DIA_Allergy_Change);

            allergy = (PersonalInfoAllergy)this.callbackData["allergy"];
            this.txtContent.Text = allergy.Description;
         }
         else
         {
            builder.SetTitle(Resource.String.DIA_Allergy_Add);

            allergy = new PersonalInfoAllergy();
            this.callbackData["allergy"] = allergy;
         }



         builder.SetView(view);

         builder.SetPositiveButton(Resource.String.ok, (senderAlert, args) =>
         {
            allergy.Description = this.txtContent.Text;
            allergy.Save();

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
               allergy.Delete();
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
