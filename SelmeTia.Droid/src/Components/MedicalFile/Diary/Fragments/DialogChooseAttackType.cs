/*
 * Shows an alert dialog with three lists of NEF attack types (custom, general and partial), each
 * built by NefAttackTypesAdapter and given the name of the type currently chosen. The current main
 * type, partial type, general type and custom name come in through the parameterized constructor
 * and are kept only in fields, not in saved state. When an item is picked, Onclick forwards it to
 * the caller's callback and closes the dialog. An instance recreated by the system has no callback
 * and closes itself in OnCreate.
 */
using System;
using Android.App;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.More.Modules.NEF;
using SelmeTia.Models.UserDB;

namespace SelmeTia.Droid.Components.MedicalFile.Diary.Fragments
{
    /// <summary>
    /// Dialog for choosing the attacktype.
    /// </summary>
    public class DialogChooseAttackType : DialogFragment
    {
        NEF_Attack_MainType _mainType;
        NEF_Attack_PartialType _partialType;
        NEF_Attack_GeneralType _generalType;
        string _customName;
        CallBack _callBack;

        /// <summary>
        /// Constructor
        /// </summary>
        public DialogChooseAttackType()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Recreated by the system without a callback: close it.
            if (_callBack == null)
                DismissAllowingStateLoss();
        }

        /// <summary>
        /// Sets the callback when this dialog is dismissed
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="mainType"></param>
        /// <param name="partialType"></param>
        /// <param name="generalType"></param>
        public DialogChooseAttackType(CallBack callback, NEF_Attack_MainType mainType, NEF_Attack_PartialType partialType, NEF_Attack_GeneralType generalType, string customName)
        {
            // These values are read only when the dialog view is built, to work out which type
            // name is passed to the lists.
            _mainType = mainType;
            _partialType = partialType;
            _generalType = generalType;
            _customName = customName;

            _callBack = callback;

        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);

            View view = Activity.LayoutInflater.Inflate(Resource.Layout.activity_test_nef_dialog, null);

            builder.SetTitle(Resource.String.attack_type_dialog_title);

            // The cancel handler is empty: the alert dialog closes itself when the button is
            // pressed, and no callback runs.
            builder.SetNegativeButton(Resource.String.cancel, delegate
            {
            });

            builder.SetView(view);


            string entry;
            // A custom type is named by the free text the caller supplied; every other type gets a
            // name composed from the three enum values.
            if (_mainType == NEF_Attack_MainType.CUSTOM)
                entry = _customName;
            else
                entry = TimeLineEntryNEF_Attack.GetTypeName(_mainType, _partialType, _generalType);


            RecyclerView itemLayout = view.FindViewById<RecyclerView>(Resource.Id.itemCustom);
            itemLayout.SetLayoutManager(new LinearLayoutManager(Activity));
            // All three lists share the same current name and the same Onclick handler, so a pick
            // in any of them ends the dialog the same way.
            itemLayout.SetAdapter(new NefAttackTypesAdapter(Activity, NEF_Attack_MainType.CUSTOM, entry, Onclick));

            RecyclerView itemLayout2 = view.FindViewById<RecyclerView>(Resource.Id.itemGeneral);
            itemLayout2.SetLayoutManager(new LinearLayoutManager(Activity));
            itemLayout2.SetAdapter(new NefAttackTypesAdapter(Activity, NEF_Attack_MainType.GENERAL_TYPE, entry, Onclick));

            RecyclerView itemLayout3 = view.FindViewById<RecyclerView>(Resource.Id.itemPartial);
            itemLayout3.SetLayoutManager(new LinearLayoutManager(Activity));
            itemLayout3.SetAdapter(new NefAttackTypesAdapter(Activity, NEF_Attack_MainType.PARTIAL_TYPE, entry, Onclick));

            return builder.Create();
        }

        /// <summary>
        /// When a type is clicked the callback is started
        /// </summary>
        /// <param name="mainType"></param>
        /// <param name="generalType"></param>
        /// <param name="partialType"></param>
        /// <param name="customType"></param>
        private void Onclick(NEF_Attack_MainType mainType, NEF_Attack_GeneralType generalType, NEF_Attack_PartialType partialType, string customType)
        {
            // The adapter reports general before partial, while CallBack takes partial before
            // general, so the two are swapped here. The callback is null-checked, and the dialog
            // is dismissed either way.
            _callBack?.Invoke(mainType, partialType, generalType, customType);
            Dismiss();
        }

        public delegate void CallBack(NEF_Attack_MainType mainType, NEF_Attack_PartialType partialType, NEF_Attack_GeneralType generalType, string customName);
    }
}
