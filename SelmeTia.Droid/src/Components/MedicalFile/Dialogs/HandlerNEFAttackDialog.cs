/*
 * Shows a form for creating or editing one NEF attack timeline entry: time of day, duration in
 * minutes and seconds, recovery time, attack type, intensity, two checkboxes and a note.
 * OnCreateDialog binds the views, wires up the pickers and sub-dialogs, and fills the fields
 * through PopulateFields, from the given attack or a fresh one. Pickers and sub-dialogs only write
 * display text or attack fields. OK reads the widgets back into the attack, saves it and hands it
 * to the AddAttack callback together with the isNew flag. Remove, offered only for an existing
 * attack, passes it to the DeleteAttack callback without deleting it here.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.MedicalFile.Diary.Fragments;
using SelmeTia.Models.UserDB;
using SelmeTia.Models.UserDB.PersonalInfo;

namespace SelmeTia.Droid.Components.MedicalFile.Dialogs
{
   public class HandlerNEFAttackDialog : DialogFragment
   {
      // Textviews
      private TextView txtIntensiteit, hintTimer, hintAanval,
                       hintDuration, hintHersteltijd,
                       txtAanvalsType, txtTimer,
                       txtHerstelTijd, txtDuration;

      // Edittextviews
      private EditText durationMinuteField, durationSecondField, etNote;

      // Checkboxes
      private CheckBox checkBoxMedication, checkBoxAnticipation;

      private SeekBar seekIntensiteit;

      // Tijden
      private TimePickerDialog timeDialog, durationDialog;

      /// <summary>
      /// Null until OnCreateDialog replaces a missing attack with a new TimeLineEntryNEF_Attack;
      /// from then on every handler works on this object.
      /// </summary>
      private TimeLineEntryNEF_Attack attack;
      private bool isNew;
      /// <summary>
      /// Set once the intensity slider moves. OK uses it to tell an untouched slider, which keeps
      /// the stored intensity, from a chosen value.
      /// </summary>
      private bool seekerUpdate;

      private string[] recoveryTime;

      /// <summary>
      /// Receives the saved attack and the isNew flag after OK.
      /// </summary>
      public delegate void AddAttack(TimeLineEntryNEF_Attack attack, bool isNew);

      private AddAttack ReturnAttackToFragment;
      /// <summary>
      /// Receives the attack when Remove is pressed, which is only offered for an attack that
      /// existed when the dialog opened.
      /// </summary>
      public delegate void DeleteAttack(TimeLineEntryNEF_Attack attack);

      private DeleteAttack DeleteAttackInFragment;

      public HandlerNEFAttackDialog()
      {
      }

      /// <summary>
      /// Without the callback, as after Android recreates the fragment through the parameterless
      /// constructor, the dialog closes itself. DismissAllowingStateLoss lets this happen even
      /// after state has been saved.
      /// </summary>
      public override void OnCreate(Bundle savedInstanceState)
      {
         base.OnCreate(savedInstanceState);
         if (ReturnAttackToFragment == null)
            DismissAllowingStateLoss();
      }

      public HandlerNEFAttackDialog(AddAttack fragmentCallback, DeleteAttack deleteCallback, TimeLineEntryNEF_Attack attack = null)
      {
         this.ReturnAttackToFragment = fragmentCallback;
         this.DeleteAttackInFragment = deleteCallback;
         this.attack = attack;
      }

      public override Dialog OnCreateDialog(Bundle savedInstanceState)
      {
         var builder = new AlertDialog.Builder(Activity);

         if (attack == null)
            builder.SetTitle(Activity.Resources.GetString(Resource.String.dia_journal_new));
         else
            builder.SetTitle(Activity.Resources.GetString(Resource.String.dia_journal_update));

         var view = Activity.LayoutInflater.Inflate(Resource.Layout.addAttack_tabele, null);

         txtTimer = view.FindViewById<TextView>(Resource.Id.txtTimer);
         durationMinuteField = view.FindViewById<EditText>(Resource.Id.durationMinuteField);
         durationSecondField = view.FindViewById<EditText>(Resource.Id.durationSecondField);
         txtHerstelTijd = view.FindViewById<TextView>(Resource.Id.txtHerstelTijd);
         txtAanvalsType = view.FindViewById<TextView>(Resource.Id.txtAanvalsType);
         checkBoxMedication = view.FindViewById<CheckBox>(Resource.Id.checkBoxMedication);
         checkBoxAnticipation = view.FindViewById<CheckBox>(Resource.Id.checkBoxAnticipation);
         seekIntensiteit = view.FindViewById<SeekBar>(Resource.Id.seekIntensiteit);
         txtIntensiteit = view.FindViewById<TextView>(Resource.Id.txtIntensiteit);
         hintTimer = view.FindViewById<TextView>(Resource.Id.hintTimer);
         hintAanval = view.FindViewById<TextView>(Resource.Id.hintAanval);
         hintDuration = view.FindViewById<TextView>(Resource.Id.hintDuration);
         hintHersteltijd = view.FindViewById<TextView>(Resource.Id.hintHersteltijd);
         etNote = view.FindViewById<EditText>(Resource.Id.etNote);

         recoveryTime = Activity.Resources.GetStringArray(Resource.Array.herstelTijd);

         if (attack != null)
            timeDialog = new TimePickerDialog(Activity, TimePickerCallbackTime, attack.Hours, attack.Minutes, true);
         else          
            timeDialog = new TimePickerDialog(Activity, TimePickerCallbackTime, DateTime.Today.Hour, DateTime.Today.Minute, true);


         txtTimer.Click += delegate
         {
            timeDialog.Show();
         };

         txtHerstelTijd.Click += delegate
         {
            AlertDialog alert = new AlertDialog.Builder(Activity)
            .SetTitle(Resource.String.CONL_Signed_List2)
            .SetItems(recoveryTime, (o, eventArgs) => { updateRecovery(eventArgs.Which); })
            .SetNegativeButton(Resource.String.dia_cancel, (o, eventArgs) => { return; })
            .Create();

            alert.Show();
         };

         // attack is read at click time. By then the code below has replaced a null attack with a
         // new one, so the chooser gets the current type values.
         txtAanvalsType.Click += delegate 
         {        
            var ft = Activity.FragmentManager.BeginTransaction();
            var dialog = new DialogChooseAttackType(AttackTypeCallBack, attack.NEF_Attack_MainType, attack.NEF_Attack_PartialType, attack.NEF_Attack_GeneralType, attack.NEF_Attack_CustomType);
            dialog.Show(ft, "dialog");
         };


         seekIntensiteit.ProgressChanged += delegate
         {
            updateSeekIntensity();
         };

         // Only an existing attack gets a Remove button. A new attack starts at intensity 0, which
         // PopulateFields shows as not filled.
         if (attack != null)
         {
            isNew = false;
            PopulateFields(attack, isNew);

            builder.SetNeutralButton(Resource.String.dia_journal_remove, (sender, args) => { DeleteAttackInFragment?.Invoke(attack); });
         }
         else
         {
            isNew = true;
            attack = new TimeLineEntryNEF_Attack();
            attack.NEF_Attack_Intensity = 0;
            PopulateFields(attack, isNew);
         }

         builder.SetView(view);

         builder.SetPositiveButton(Resource.String.ok, (senderAlert, args) =>
         {
            // Text equal to the localized not-filled label is stored as the AppResources
            // not-filled marker; any other text is stored as shown.
            attack.NEF_Attack_RecoveryPeriod = txtHerstelTijd.Text.Equals(GetString(Resource.String.UW_NotFilled)) ? AppResources.TimeLineEntryNEF_AttackNotFilledIn : txtHerstelTijd.Text;
            attack.NEF_Attack_TimeMinutes = getMinutes();
            int duration;
            // Empty or non-numeric input makes Convert throw and counts as 0. For example, minutes
            // "2" with seconds "" gives 120 seconds, and "2" with "30" gives 150.
            try { duration = Convert.ToInt32(durationMinuteField.Text); } catch { duration = 0; }

            int durationsecs;
            try { durationsecs = Convert.ToInt32(durationSecondField.Text); } catch { durationsecs = 0; }

            attack.NEF_Attack_DurationSeconds = (duration * 60) + durationsecs;

            attack.NEF_Attack_FeltIt = checkBoxAnticipation.Checked;
            attack.NEF_Attack_Aborted = checkBoxMedication.Checked;

            // A new attack with an unmoved slider gets 0, meaning not filled. A moved slider
            // stores Progress + 1. An existing attack with an untouched slider keeps its stored
            // intensity.
            if (seekerUpdate == false && isNew == true)
               attack.NEF_Attack_Intensity = 0;
            else if (seekerUpdate == true)
               attack.NEF_Attack_Intensity = seekIntensiteit.Progress + 1;

            attack.NEF_Attack_Note = etNote.Text.Length > 0 ? etNote.Text : null;

            attack.Save();

            ReturnAttackToFragment?.Invoke(attack, isNew);
         });

         builder.SetNegativeButton(Resource.String.dia_cancel, delegate {
            return;
         });

         return builder.Create();
      }

      /// <summary>
      /// Applies the result of DialogChooseAttackType to the attack and the type label. A custom
      /// type without a name opens an input dialog; the entered name is appended to PersonalInfo's
      /// NEF_Attack_UserTypes, saved and set on the attack. Other main types take the partial and
      /// general types and show the attack's TypeName.
      /// </summary>
      private void AttackTypeCallBack(NEF_Attack_MainType maintype, NEF_Attack_PartialType partialtype, NEF_Attack_GeneralType generaltype, string customname)
      {
         attack.NEF_Attack_MainType = maintype;

         if (maintype == NEF_Attack_MainType.Custom)
         {
            if (customname == null)
            {
               // no custom type selected? Ask for filling out the custom type.
               var view = Activity.LayoutInflater.Inflate(Resource.Layout.editAttackCustomType, null);
               // This EditText is only a placeholder; after Show it is replaced by the
               // txtCustomType field of the inflated layout.
               var textview = new EditText(Activity);

               var alert = new AlertDialog.Builder(Activity)
               .SetView(view)
               .SetMessage(Activity.GetString(Resource.String.dia_custom_add_body))
               .SetTitle(Activity.GetString(Resource.String.dia_custom_add_title))
               .SetPositiveButton(Activity.GetString(Resource.String.dia_custom_add_input), delegate
               {
                  // The lambda captures the textview variable rather than its first value, so at
                  // click time it reads the field found after Show.
                  customname = textview.Text;
                  
                  PersonalInfo p = PersonalInfo.Instance;
                  List<string> list = p.NEF_Attack_UserTypes;
                  list.Add(customname);
                  // The list is assigned back to the property, so PersonalInfo's setter receives
                  // the updated list before Save.
                  p.NEF_Attack_UserTypes = list;                  
                  p.Save();

                  txtAanvalsType.Text = customname;
                  attack.NEF_Attack_CustomType = customname;
               })
               .SetNegativeButton(Activity.GetString(Resource.String.dia_cancel), delegate { return; })
               .Show();

               // The dialog's content exists only once Show has run, which is why this lookup
               // comes after Show.
               textview = alert.FindViewById<EditText>(Resource.Id.txtCustomType);
            }
            else
            {
               attack.NEF_Attack_CustomType = customname;
               txtAanvalsType.Text = customname;
            }
         }
         else
         {
            attack.NEF_Attack_PartialType = partialtype;
            attack.NEF_Attack_GeneralType = generaltype;
            txtAanvalsType.Text = attack.TypeName;
         }
      }

      private void PopulateFields(TimeLineEntryNEF_Attack attack, bool isNew)
      {
         Logger.Log("PopulateFields()");

         // A TypeName equal to the AppResources marker is shown as the localized not-filled label,
         // the reverse of the mapping on OK. The recovery period is treated the same way, and also
         // when it is empty.
         txtAanvalsType.Text = attack.TypeName.Equals(AppResources.TimeLineEntryNEF_AttackNotFilledIn) ? GetString(Resource.String.UW_NotFilled) : attack.TypeName;
         txtHerstelTijd.Text = string.IsNullOrEmpty(attack.NEF_Attack_RecoveryPeriod) || attack.NEF_Attack_RecoveryPeriod.Equals(AppResources.TimeLineEntryNEF_AttackNotFilledIn) ? GetString(Resource.String.UW_NotFilled) : attack.NEF_Attack_RecoveryPeriod;

         string mins = attack.Minutes.ToString("D2");
         if (isNew)
            txtTimer.Text = "00:00";
         else
            txtTimer.Text = attack.Hours.ToString() + ":" + mins;

         //stuff for duration
         durationMinuteField.Text = "";
         durationSecondField.Text = "";

         if (!isNew)
         {
            // A zero part is left blank instead of showing 0; for example, 0 minutes and 45
            // seconds show "" and "45".
            if (attack.DurationMinutes != 0)
            {
               durationMinuteField.Text = attack.DurationMinutes.ToString();
            }
            if (attack.DurationSeconds != 0)
            {
               durationSecondField.Text = attack.DurationSeconds.ToString();
            }
         }

         checkBoxAnticipation.Checked = attack.NEF_Attack_FeltIt;
         checkBoxMedication.Checked = attack.NEF_Attack_Aborted;

         Logger.Log("intensity: " + attack.NEF_Attack_Intensity.ToString());

         // Stored intensity n sits at slider progress n - 1, so intensity 5 gives progress 4. A
         // value of 0 means not filled and shows the label with the slider at 0.
         if (attack.NEF_Attack_Intensity != 0)
         {
            seekIntensiteit.Progress = attack.NEF_Attack_Intensity - 1;
            txtIntensiteit.Text = attack.NEF_Attack_Intensity.ToString();
         }
         else
         {
            seekIntensiteit.Progress = 0;
            txtIntensiteit.Text = this.Activity.Resources.GetString(Resource.String.UW_NotFilled);
         }

         if (attack.NEF_Attack_Note != null)
            etNote.Text = attack.NEF_Attack_Note;
      }

      /// <summary>
      /// Parses the "H:MM" text in txtTimer into minutes after midnight, so "9:05" gives 545 and
      /// "00:00" gives 0. The text must have numbers on both sides of a colon; PopulateFields and
      /// the time picker callback write it in that form.
      /// </summary>
      private int getMinutes()
      {
         string time = txtTimer.Text;
         string hoursText = time.Split(':')[0], minutesText = time.Split(':')[1];
         int hours = Convert.ToInt32(hoursText), minutes = Convert.ToInt32(minutesText);

         return (hours * 60) + minutes;
      }

      // EventHandler wanneer we een tijd aanpassen
      void TimePickerCallbackTime(object sender, TimePickerDialog.TimeSetEventArgs e)
      {
         // Hours are written unpadded and minutes padded to two digits, so 9 and 5 become "9:05",
         // the form getMinutes parses.
         int hoursGiven = e.HourOfDay;
         int minutesGiven = e.Minute;
         string timeUpdate = string.Format("{0}:{1}", hoursGiven, minutesGiven.ToString().PadLeft(2, '0'));
         txtTimer.Text = timeUpdate;
      }

      private void updateRecovery(int i)
      {
         // i is the index of the tapped list item, so it stays within recoveryTime.
         txtHerstelTijd.Text = recoveryTime[i];
      }

      void updateSeekIntensity()
      {
         // Slider position p is shown as p + 1, the same value OK stores.
         seekerUpdate = true;
         txtIntensiteit.Text = (seekIntensiteit.Progress + 1).ToString();
      }
   }
}
