// Stands in for Android.App.DialogFragment (framework): a fragment shown as a Dialog.
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidStandIn;

namespace Android.App
{
    public partial class DialogFragment : Fragment, IDialogInterfaceOnCancelListener, IDialogInterfaceOnDismissListener
    {
        public const int StyleNormal = 0;
        public const int StyleNoTitle = 1;
        public const int StyleNoFrame = 2;
        public const int StyleNoInput = 3;

        private Dialog _dialog;
        private bool _cancelable = true;
        private bool _dismissed = true;
        private bool _viewDestroyed;
        private int _backStackId = -1;

        public DialogFragment()
        {
        }

        public DialogFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Dialog Dialog => _dialog;

        public bool ShowsDialog { get; set; } = true;

        public int Style { get; private set; }

        public virtual int Theme { get; private set; }

        public bool Cancelable
        {
            get => _cancelable;
            set
            {
                _cancelable = value;
                _dialog?.SetCancelable(value);
            }
        }

        public bool IsDismissed => _dismissed;

        public virtual void SetStyle(int style, int theme)
        {
            Style = style;
            if (theme != 0)
            {
                Theme = theme;
            }
        }

        public virtual void Show(FragmentManager manager, string tag)
        {
            _dismissed = false;
            manager.BeginTransaction().Add(this, tag).Commit();
        }

        public virtual int Show(FragmentTransaction transaction, string tag)
        {
            _dismissed = false;
            transaction.Add(this, tag);
            _viewDestroyed = false;
            _backStackId = transaction.Commit();
            return _backStackId;
        }

        public virtual void ShowNow(FragmentManager manager, string tag)
        {
            _dismissed = false;
            manager.BeginTransaction().Add(this, tag).CommitNow();
        }

        public virtual void Dismiss()
        {
            DismissInternal();
        }

        public virtual void DismissAllowingStateLoss()
        {
            DismissInternal();
        }

        private void DismissInternal()
        {
            if (_dismissed)
            {
                return;
            }
            _dismissed = true;
            if (_dialog != null)
            {
                _dialog.Dismiss();
            }
            _viewDestroyed = true;
            var manager = FragmentManager;
            if (manager == null)
            {
                return;
            }
            if (_backStackId >= 0)
            {
                manager.PopBackStack(_backStackId, FragmentManager.PopBackStackInclusive);
                _backStackId = -1;
            }
            else
            {
                manager.BeginTransaction().Remove(this).CommitAllowingStateLoss();
            }
        }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            return new Dialog(Activity, Theme);
        }

        public virtual void OnCancel(IDialogInterface dialog)
        {
        }

        public virtual void OnDismiss(IDialogInterface dialog)
        {
            if (!_viewDestroyed)
            {
                DismissInternal();
            }
        }

        internal override View StandInPerformCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            if (StandInRecord.ContainerId != 0)
            {
                ShowsDialog = false;
            }
            if (ShowsDialog)
            {
                _dialog = OnCreateDialog(savedInstanceState);
            }
            return base.StandInPerformCreateView(inflater, container, savedInstanceState);
        }

        internal override void StandInPerformActivityCreated(Bundle savedInstanceState)
        {
            if (ShowsDialog && _dialog != null)
            {
                var view = View;
                if (view != null)
                {
                    if (view.Parent != null)
                    {
                        throw new Java.Lang.IllegalStateException("DialogFragment can not be attached to a container view");
                    }
                    _dialog.SetContentView(view);
                }
                _dialog.SetCancelable(_cancelable);
                _dialog.SetOnCancelListener(this);
                _dialog.SetOnDismissListener(this);
            }
            base.StandInPerformActivityCreated(savedInstanceState);
        }

        internal override void StandInPerformStart()
        {
            base.StandInPerformStart();
            if (_dialog != null)
            {
                _viewDestroyed = false;
                _dialog.Show();
            }
        }

        internal override void StandInPerformStop()
        {
            base.StandInPerformStop();
            _dialog?.Hide();
        }

        internal override void StandInPerformDestroyView()
        {
            base.StandInPerformDestroyView();
            if (_dialog != null)
            {
                _viewDestroyed = true;
                _dialog.Dismiss();
                _dialog = null;
            }
        }

        internal override void StandInPerformDetach()
        {
            base.StandInPerformDetach();
            _dismissed = true;
        }
    }
}
