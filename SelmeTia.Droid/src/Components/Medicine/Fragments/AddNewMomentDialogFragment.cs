/*
 * Shows a non-cancelable dialog for creating a new intake moment or editing an existing one, and
 * passes the result to the target fragment. The edit form is built inside EditIntakeDetailsHelper:
 * OnCreateDialog either starts a blank intake or loads the moment whose id arrived through
 * NewInstance. OnShow wires the save button after the dialog is displayed, so invalid input leaves
 * the dialog open. A valid save goes to the target fragment through IOnDismissListener:
 * AddIntakeToView for a new moment, UpdateIntakeView for an edited one. Activity results go to the
 * helper first.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

using DialogFragment = Android.Support.V4.App.DialogFragment;
using Fragment = Android.Support.V4.App.Fragment;
using SelmeTia.Models.UserDB.Schedule;
using SelmeTia.Droid.Helpers;

namespace SelmeTia.Droid.Components.Medicine.Fragments
{
    public class AddNewMomentDialogFragment : DialogFragment, IDialogInterfaceOnShowListener
    {

        /// <summary>
        /// Owns the form inside the dialog view; it is created in OnCreateDialog and read by the
        /// save handler and OnActivityResult, so both depend on OnCreateDialog having run.
        /// </summary>
        private EditIntakeDetailsHelper editIntakeHelper;

        /// <summary>
        /// Stays null in create mode; when set, a save calls UpdateIntakeView instead of
        /// AddIntakeToView.
        /// </summary>
        private Models.UserDB.Schedule.Moment Moment;

        /// <summary>
        /// The target fragment must implement this to receive the saved moment; otherwise the save
        /// still dismisses the dialog but the result is dropped.
        /// </summary>
        public interface IOnDismissListener
        {
            void AddIntakeToView(Models.UserDB.Schedule.Moment moment);

            void UpdateIntakeView(Models.UserDB.Schedule.Moment moment);
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            //  Log Analitics: nieuw innamemoment
            Fb.Log("edit_moment_dialog_view");

            // Back presses and outside touches no longer close the dialog, so it only closes
            // through Annuleren or a valid save.
            Cancelable = false;

            // NewInstance always stores this key, possibly with a null value, which reads back as
            // null and selects create mode.
            var momentId = Arguments?.GetString(KeyMomentId);

            if (momentId != null)
            {
                Moment = Models.UserDB.Schedule.Moment.Get(momentId);
            }

            View view = Activity.LayoutInflater.Inflate(Resource.Layout.intake_edit_details, null);

            editIntakeHelper = new EditIntakeDetailsHelper(this, view, false);

            string title;

            // Covers both a missing id and an id for which Get returned null, so either case opens
            // an empty form.
            if (Moment == null)
            {
                editIntakeHelper.CreateNewIntake();
                title = "Nieuw innamemoment";
            }
            else
            {
                editIntakeHelper.SetIntake(Models.UserDB.Schedule.Moment.Get(momentId));
                title = "Moment aanpassen";
            }

            var dialog = new AlertDialog.Builder(Context).SetTitle(title).SetView(view)
              .SetPositiveButton("Opslaan", (EventHandler<DialogClickEventArgs>)null)
              .SetNegativeButton("Annuleren", (sender, args) => {

                  Fb.Log("edit_moment_cancel");
              })
              .Create();

            dialog.SetOnShowListener(this);

            //http://stackoverflow.com/a/5729256
            dialog.Window.SetSoftInputMode(SoftInput.StateVisible);

            return dialog;
        }

        /// <summary>
        /// When validation fails nothing happens and the dialog stays open; Dismiss is only reached
        /// after a valid save.
        /// </summary>
        void HandleDialogPositiveButtonClick(object sender, EventArgs e)
        {
            if (editIntakeHelper.IsValidInput())
            {                
                //  Log Analytics: opslaan
                Fb.Log("edit_moment_save");

                var newIntake = editIntakeHelper.GetFinalIntake();

                if (Moment == null)
                {
                    ((TargetFragment as IOnDismissListener))?.AddIntakeToView(newIntake);
                }
                else
                {
                    ((TargetFragment as IOnDismissListener))?.UpdateIntakeView(newIntake);
                }

                Dismiss();
            }
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // The helper gets the first chance at the result; a true return means it handled it
            // and the base class is skipped.
            if (editIntakeHelper.OnActivityResult(requestCode, (Result)resultCode, data))
            {
                return;
            }

            base.OnActivityResult(requestCode, resultCode, data);
        }

        public void OnShow(IDialogInterface dialog)
        {
            var d = dialog as AlertDialog;

            if (d != null)
            {
                var positiveButton = d.GetButton((int)DialogButtonType.Positive);

                // Setting Click on the button replaces AlertDialog's built-in listener, which
                // would otherwise close the dialog on every press; this can only be done once the
                // dialog is shown and its buttons exist.
                positiveButton.Click += HandleDialogPositiveButtonClick;
            }
        }

        public static AddNewMomentDialogFragment NewInstance(string momentId = null)
        {
            var fragment = new AddNewMomentDialogFragment { Arguments = new Bundle() };
            fragment.Arguments.PutString(KeyMomentId, momentId);

            return fragment;
        }

        #region const en readonly const

        const string KeyMomentId = "MomentId";

        #endregion
    }
}
