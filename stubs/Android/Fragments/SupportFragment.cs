// Stands in for Android.Support.V4.App.Fragment, FragmentManager, FragmentTransaction and DialogFragment (support library): the bases of FragmentSurface.cs with the support types, plus what differs.
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using AndroidStandIn;

namespace Android.Support.V4.App
{
    public partial class Fragment : FragmentBase<Fragment, FragmentManager, FragmentActivity>
    {
        public Fragment()
        {
        }

        public Fragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
        }

        internal override FragmentManager ManagerFor(FragmentManagerCore core) => FragmentManager.For(core);

        internal override void StandInPerformActivityResult(int requestCode, int resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        internal override void StandInPerformDestroy()
        {
            base.StandInPerformDestroy();
            if (!StandInRecord.RetainInstance)
            {
                Android.Arch.Lifecycle.ViewModelProviders.Clear(this);
            }
        }
    }

    public partial class FragmentManager : FragmentManagerBase<Fragment, FragmentTransaction>
    {
        internal FragmentManager(FragmentManagerCore core) : base(core)
        {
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

    /// <summary>A fragment shown as a Dialog (Dialog.Show registers it with the host); the dialog's life is DialogPart's.</summary>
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
        /// In this stub it does the same as Dismiss, unlike the support library, where Dismiss
        /// commits its removal with commit, which throws once the host's state is saved, while
        /// DismissAllowingStateLoss uses commitAllowingStateLoss and does not throw.
        /// </summary>
        public virtual void DismissAllowingStateLoss() => StandInDialog.Dismiss();

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity, Theme);

        public virtual void OnCancel(IDialogInterface dialog)
        {
        }

        public virtual void OnDismiss(IDialogInterface dialog) => StandInDialog.OnDismiss();
    }
}
