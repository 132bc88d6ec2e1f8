/*
 * Shows an add-or-edit dialog for a practitioner's name, specialism and organisation, and passes
 * the data dictionary back through a callback. The PersonalInfoPractitioner travels under the
 * "behandelaar" key; a missing dictionary or key yields a new practitioner. On OK the fields are
 * copied into it and it is linked to the loaded PersonalInfo and saved. It is then added to that
 * record's Practitioners, and the record is saved too. A "view" key adds a Remove button that
 * deletes the practitioner and flags "delete" = true.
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
   public class HandlerDialog : DialogFragment
   {
      private EditText txtNaam, txtSpecialisme, txtInstantie;
      private Action<Dictionary<string, object>> callback;
      private Dictionary<string, object> data;

      public HandlerDialog()
      {
      }

      public override void OnCreate(Bundle savedInstanceState)
      {
         base.OnCreate(savedInstanceState);

         // The callback does not survive Android recreating the fragment through the parameterless
         // constructor, so the dialog dismisses itself in that case.
         if (this.callback == null)
            this.Dismiss();
      }

      public HandlerDialog(Action<Dictionary<string, object>> action, Dictionary<string, object> dictionary = null)
      {
         this.callback = action;
         this.data = dictionary;
      }

      public override Dialog OnCreateDialog(Bundle savedInstanceState)
      {
         var builder = new AlertDialog.Builder(this.Activity);

         // The title depends only on whether a dictionary was passed. A dictionary without a
         // "behandelaar" entry therefore gets the edit title while a new practitioner is created
         // below.
         if (this.data == null)
            builder.SetTitle("Voeg behandelaar toe");
         else
            builder.SetTitle("Wijzig behandelaar");


         var view = this.Activity.LayoutInflater.Inflate(Resource.Layout.addTherapist, null);

         if(data == null)
            this.data = new Dictionary<string, object>();

         if (!this.data.ContainsKey("behandelaar"))
            this.data["behandelaar"] = new PersonalInfoPractitioner();
         // The same object is filled by OK and deleted by Remove, so the caller sees either result
         // through the dictionary.
         var behandelaar = (PersonalInfoPractitioner)this.data["behandelaar"];

         this.txtNaam = view.FindViewById<EditText>(Resource.Id.txtNaam);
         this.txtNaam.Text = behandelaar.Name;

         this.txtSpecialisme = view.FindViewById<EditText>(Resource.Id.txtSpecialisme);
         this.txtSpecialisme.Text = behandelaar.Specialism;

         this.txtInstantie = view.FindViewById<EditText>(Resource.Id.txtInstantie);
         this.txtInstantie.Text = behandelaar.Organisation;


         builder.SetView(view);

         builder.SetPositiveButton(Resource.String.ok, (senderAlert, args) =>
         {
            if (!data.ContainsKey("behandelaar"))
               data["behandelaar"] = new PersonalInfoPractitioner();

            PersonalInfo p = PersonalInfo.GetObject();
            p.LoadChildren();

            behandelaar.Name = this.txtNaam.Text;
            behandelaar.Specialism = this.txtSpecialisme.Text;
            behandelaar.Organisation = this.txtInstantie.Text;
            behandelaar.PersonalInfo = p;
            // The practitioner is saved before it is added to Practitioners, and the record is
            // saved afterwards, so both the practitioner and the record's list are stored.
            behandelaar.Save();
            p.Practitioners.Add(behandelaar);
            p.Save();

            if (callback != null)
               callback(data);
         });

         builder.SetNegativeButton(Resource.String.dia_cancel, (senderAlert, args) =>
         {
            return;
         });

         if (data.ContainsKey("view"))
         {
            builder.SetNeutralButton(this.Resources.GetString(Resource.String.DIA_Remove), (senderAlert, args) =>
            {
               behandelaar.Delete();
               data.Add("delete", true);
               callback(data);
            });
         }

         return builder.Create();
      }
   }
}
