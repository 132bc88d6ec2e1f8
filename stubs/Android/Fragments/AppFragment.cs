// Stands in for Android.App.Fragment, FragmentManager, FragmentTransaction and DialogFragment (framework fragments): the bases of FragmentSurface.cs with the framework types, plus what differs.
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using AndroidStandIn;

namespace Android.App
{
    public partial class Fragment : FragmentBase<Fragment, FragmentManager, Activity>
    {
        public Fragment()
        {
        }

        public Fragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        internal override FragmentManager ManagerFor(FragmentManagerCore core) => FragmentManager.For(core);

        internal override void StandInPerformActivityResult(int requestCode, int resultCode, Intent data) => OnActivityResult(requestCode, (Result)resultCode, data);
    }

    public partial class FragmentManager : FragmentManagerBase<Fragment, FragmentTransaction>
    {
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Activity, FragmentManager> ByActivity =
            new System.Runtime.CompilerServices.ConditionalWeakTable<Activity, FragmentManager>();

        internal FragmentManager(FragmentManagerCore core) : base(core)
        {
        }

        /// <summary>The activity's framework manager (Activity.FragmentManager makes it once).</summary>
        public FragmentManager(Activity activity) : this(new FragmentManagerCore(activity, null))
        {
            ByActivity.AddOrUpdate(activity, this);
            // made after the activity has moved on: catch up with where it is (the host dispatches only the steps after this)
            var state = activity.State;
            if (state >= ActivityState.Created && state <= ActivityState.Stopped)
            {
                Dispatch("create");
            }
            if (state >= ActivityState.Started && state <= ActivityState.Paused)
            {
                Dispatch("start");
            }
            if (state == ActivityState.Resumed)
            {
                Dispatch("resume");
            }
            if (state == ActivityState.Stopped)
            {
                Dispatch("stop");
            }
        }

        /// <summary>The engine of the activity's framework manager, if it made one.</summary>
        internal static FragmentManagerCore CoreOf(Activity activity)
        {
            return activity != null && ByActivity.TryGetValue(activity, out var manager) ? manager.StandInCore : null;
        }

        internal static FragmentManager For(FragmentManagerCore core) => core.Wrapper as FragmentManager ?? new FragmentManager(core);

        internal override FragmentTransaction NewTransaction(TransactionCore core) => new FragmentTransaction(core);
    }

    public partial class FragmentTransaction : FragmentTransactionBase<Fragment, FragmentTransaction>
    {
        internal FragmentTransaction(TransactionCore core) : base(core)
        {
        }
    }

    /// <summary>A fragment shown as a Dialog; the dialog's life is DialogPart's (FragmentSurface.cs).</summary>
    public partial class DialogFragment : Fragment, IDialogInterfaceOnCancelListener, IDialogInterfaceOnDismissListener
    {
        public const int StyleNormal = 0;
        public const int StyleNoTitle = 1;
        public const int StyleNoFrame = 2;
        public const int StyleNoInput = 3;

        public DialogFragment()
        {
            StandInDialog = new DialogPart(this, OnCreateDialog);
        }

        public DialogFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            StandInDialog = new DialogPart(this, OnCreateDialog);
        }

        public Dialog Dialog => StandInDialog.Dialog;

        public bool ShowsDialog { get => StandInDialog.ShowsDialog; set => StandInDialog.ShowsDialog = value; }

        public int Style => StandInDialog.Style;

        public virtual int Theme => StandInDialog.Theme;

        public bool Cancelable { get => StandInDialog.Cancelable; set => StandInDialog.Cancelable = value; }

        public bool IsDismissed => StandInDialog.Dismissed;

        public virtual void SetStyle(int style, int theme) => StandInDialog.SetStyle(style, theme);

        public virtual void Show(FragmentManager manager, string tag) => StandInDialog.Show(manager.StandInCore, tag, false);

        public virtual int Show(FragmentTransaction transaction, string tag) => StandInDialog.Show(transaction.StandInCore, tag);

        public virtual void ShowNow(FragmentManager manager, string tag) => StandInDialog.Show(manager.StandInCore, tag, true);

        public virtual void Dismiss() => StandInDialog.Dismiss();

        /// <summary>
        /// This does the same as Dismiss here, whereas in the framework Dismiss commits its removal
        /// normally and fails once the activity has saved its state, while this call lets that
        /// state be lost.
        /// </summary>
        public virtual void DismissAllowingStateLoss() => StandInDialog.Dismiss();

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity, Theme);

        public virtual void OnCancel(IDialogInterface dialog)
        {
        }

        public virtual void OnDismiss(IDialogInterface dialog) => StandInDialog.OnDismiss();
    }
}
