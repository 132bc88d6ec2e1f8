// Stands in for Android's dialogs: Dialog, AlertDialog (framework and support v7) with their builders, ProgressDialog, DatePickerDialog, TimePickerDialog and the DialogInterface listeners; shown dialogs are kept in Host.Dialogs.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidStandIn;

namespace Android.Content
{
    public partial interface IDialogInterface : IJavaObject
    {
        void Cancel();

        void Dismiss();
    }

    public partial interface IDialogInterfaceOnClickListener : IJavaObject
    {
        void OnClick(IDialogInterface dialog, int which);
    }

    public partial interface IDialogInterfaceOnCancelListener : IJavaObject
    {
        void OnCancel(IDialogInterface dialog);
    }

    public partial interface IDialogInterfaceOnDismissListener : IJavaObject
    {
        void OnDismiss(IDialogInterface dialog);
    }

    public partial interface IDialogInterfaceOnShowListener : IJavaObject
    {
        void OnShow(IDialogInterface dialog);
    }

    public partial interface IDialogInterfaceOnMultiChoiceClickListener : IJavaObject
    {
        void OnClick(IDialogInterface dialog, int which, bool isChecked);
    }

    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3,
    }

    public partial class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public partial class DialogMultiChoiceClickEventArgs : EventArgs
    {
        public DialogMultiChoiceClickEventArgs(int which, bool isChecked)
        {
            Which = which;
            IsChecked = isChecked;
        }

        public int Which { get; }

        public bool IsChecked { get; }
    }
}

namespace Android.App
{
    [Register("android/app/Dialog")]
    public partial class Dialog : Java.Lang.Object, IDialogInterface
    {
        readonly Context context;
        Window window;
        bool created;
        IDialogInterfaceOnShowListener showListener;
        IDialogInterfaceOnDismissListener dismissListener;
        IDialogInterfaceOnCancelListener cancelListener;

        public Dialog(Context context)
        {
            this.context = context;
            if (context is Activity activity)
            {
                OwnerActivity = activity;
            }
        }

        public Dialog(Context context, int themeResId) : this(context)
        {
            ThemeResId = themeResId;
        }

        protected Dialog(Context context, bool cancelable, IDialogInterfaceOnCancelListener cancelListener) : this(context)
        {
            IsCancelable = cancelable;
            this.cancelListener = cancelListener;
        }

        public Dialog(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            context = (Context)Host.TopActivity ?? Host.Application;
        }

        public Context Context => context;

        public int ThemeResId { get; }

        public Activity OwnerActivity { get; set; }

        public bool IsShowing { get; private set; }

        /// <summary>Whether back (or a touch outside) cancels it.</summary>
        public bool IsCancelable { get; private set; } = true;

        public bool CanceledOnTouchOutside { get; private set; } = true;

        /// <summary>The dialog's own title text (for the device).</summary>
        public string TitleText { get; protected set; }

        public event EventHandler ShowEvent;

        public event EventHandler DismissEvent;

        public event EventHandler CancelEvent;

        public Window Window
        {
            get
            {
                if (window == null)
                {
                    window = new Window(context);
                }
                return window;
            }
        }

        public LayoutInflater LayoutInflater => LayoutInflater.From(context);

        public virtual void SetContentView(int layoutResID)
        {
            Window.SetContentView(layoutResID);
        }

        public virtual void SetContentView(View view)
        {
            Window.SetContentView(view);
        }

        public virtual void SetContentView(View view, ViewGroup.LayoutParams @params)
        {
            Window.SetContentView(view, @params);
        }

        public View FindViewById(int id)
        {
            EnsureCreated();
            return Window.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            EnsureCreated();
            return Window.FindViewById<T>(id);
        }

        public virtual void SetTitle(int titleId)
        {
            TitleText = Res.GetString(titleId);
        }

        public virtual void SetTitle(Java.Lang.ICharSequence title)
        {
            TitleText = title?.ToString();
        }

        public void SetTitle(string title)
        {
            TitleText = title;
        }

        /// <summary>
        /// Always true in this stub, and the window is never asked; Android hands the request to
        /// the window, which can refuse it.
        /// </summary>
        public bool RequestWindowFeature(int featureId)
        {
            return true;
        }

        public virtual void SetCancelable(bool flag)
        {
            IsCancelable = flag;
        }

        /// <summary>
        /// Only stores the flag in this stub; Android's Dialog also makes a non-cancelable dialog
        /// cancelable when this is set to true.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel)
        {
            CanceledOnTouchOutside = cancel;
        }

        public void SetOnShowListener(IDialogInterfaceOnShowListener listener)
        {
            showListener = listener;
        }

        public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener)
        {
            dismissListener = listener;
        }

        public void SetOnCancelListener(IDialogInterfaceOnCancelListener listener)
        {
            cancelListener = listener;
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnStop()
        {
        }

        public virtual void OnBackPressed()
        {
            if (IsCancelable)
            {
                Cancel();
            }
        }

        /// <summary>Builds the content once (OnCreate), as the first Show or a FindViewById does.</summary>
        internal void EnsureCreated()
        {
            if (!created)
            {
                created = true;
                OnCreate(null);
            }
        }

        public virtual void Show()
        {
            if (!Host.IsMainThread && Host.MainThread != null)
            {
                Host.Run(Show);
                return;
            }
            // A dialog hidden with Hide keeps IsShowing true here, so a later Show returns at this
            // point without putting it back in Host.Dialogs; Android's show makes a hidden dialog
            // visible again.
            if (IsShowing)
            {
                return;
            }
            EnsureCreated();
            OnStart();
            IsShowing = true;
            lock (Host.Dialogs)
            {
                Host.Dialogs.Add(this);
            }
            Host.Post(() =>
            {
                if (!IsShowing)
                {
                    return;
                }
                showListener?.OnShow(this);
                ShowEvent?.Invoke(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Only drops the dialog from Host.Dialogs in this stub; IsShowing stays true and no view
        /// changes, while Android hides the window's decor view.
        /// </summary>
        public virtual void Hide()
        {
            lock (Host.Dialogs)
            {
                Host.Dialogs.Remove(this);
            }
        }

        public virtual void Dismiss()
        {
            if (!Host.IsMainThread && Host.MainThread != null)
            {
                Host.Post(Dismiss);
                return;
            }
            if (!IsShowing)
            {
                return;
            }
            IsShowing = false;
            lock (Host.Dialogs)
            {
                Host.Dialogs.Remove(this);
            }
            OnStop();
            Host.Post(() =>
            {
                dismissListener?.OnDismiss(this);
                DismissEvent?.Invoke(this, EventArgs.Empty);
            });
        }

        public virtual void Cancel()
        {
            if (!Host.IsMainThread && Host.MainThread != null)
            {
                Host.Post(Cancel);
                return;
            }
            if (IsShowing)
            {
                cancelListener?.OnCancel(this);
                CancelEvent?.Invoke(this, EventArgs.Empty);
            }
            Dismiss();
        }

        /// <summary>The dialog's view tree (for the device).</summary>
        public View ContentView
        {
            get
            {
                EnsureCreated();
                return Window.DecorView;
            }
        }
    }

    public partial class AlertDialog : AlertDialogBase
    {
        protected AlertDialog(Context context) : base(context)
        {
        }

        protected AlertDialog(Context context, int themeResId) : base(context, themeResId)
        {
        }

        protected AlertDialog(Context context, bool cancelable, IDialogInterfaceOnCancelListener cancelListener) : base(context, cancelable, cancelListener)
        {
        }

        /// <summary>
        /// The drawable is ignored in this stub, so no icon appears; Android's AlertDialog shows it
        /// in the title.
        /// </summary>
        public void SetIcon(Android.Graphics.Drawables.Drawable icon) { }
        public void SetButton(int whichButton, string text, IDialogInterfaceOnClickListener listener) => Parts.SetButton(whichButton, text, listener == null ? null : (EventHandler<DialogClickEventArgs>)((s, e) => listener.OnClick(this, e.Which)));

        public partial class Builder : AlertBuilderBase<Builder, AlertDialog>
        {
            public Builder(Context context) : base(context)
            {
            }

            /// <summary>
            /// The theme is dropped in this stub, since NewDialog uses the plain constructor;
            /// Android builds the dialog with that theme.
            /// </summary>
            public Builder(Context context, int themeResId) : base(context)
            {
            }

            internal override AlertDialog NewDialog() => new AlertDialog(Context);
        }
    }

    /// <summary>A dialog with a message and a spinning (or horizontal) progress.</summary>
    public partial class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context)
        {
        }

        public ProgressDialog(Context context, int theme) : base(context, theme)
        {
        }

        public int Progress { get; set; }

        public int Max { get; set; } = 100;

        public bool Indeterminate { get; set; }

        public ProgressDialogStyle ProgressStyle { get; private set; }

        public void SetProgressStyle(int style) => ProgressStyle = (ProgressDialogStyle)style;

        public void SetProgressStyle(ProgressDialogStyle style) => ProgressStyle = style;

        public new void SetMessage(string message) => base.SetMessage(message);

        public void IncrementProgressBy(int diff) => Progress += diff;

        public static ProgressDialog Show(Context context, string title, string message)
        {
            return Show(context, title, message, false, false);
        }

        public static ProgressDialog Show(Context context, string title, string message, bool indeterminate)
        {
            return Show(context, title, message, indeterminate, false);
        }

        public static ProgressDialog Show(Context context, string title, string message, bool indeterminate, bool cancelable)
        {
            var dialog = new ProgressDialog(context);
            dialog.SetTitle(title);
            dialog.SetMessage(message);
            dialog.Indeterminate = indeterminate;
            dialog.SetCancelable(cancelable);
            dialog.Show();
            return dialog;
        }

        public static ProgressDialog Show(Context context, Java.Lang.ICharSequence title, Java.Lang.ICharSequence message, bool indeterminate, bool cancelable)
        {
            return Show(context, title?.ToString(), message?.ToString(), indeterminate, cancelable);
        }
    }

    public enum ProgressDialogStyle
    {
        Spinner = 0,
        Horizontal = 1,
    }

    /// <summary>A dialog holding a DatePicker; the positive button reports the date to its listener.</summary>
    public partial class DatePickerDialog : AlertDialog
    {
        readonly IOnDateSetListener listener;
        readonly EventHandler<DateSetEventArgs> handler;

        public DatePickerDialog(Context context, IOnDateSetListener listener, int year, int month, int dayOfMonth) : base(context)
        {
            this.listener = listener;
            Init(context, year, month, dayOfMonth);
        }

        public DatePickerDialog(Context context, int themeResId, IOnDateSetListener listener, int year, int month, int dayOfMonth) : base(context, themeResId)
        {
            this.listener = listener;
            Init(context, year, month, dayOfMonth);
        }

        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            handler = callBack;
            Init(context, year, monthOfYear, dayOfMonth);
        }

        public DatePicker DatePicker { get; private set; }

        void Init(Context context, int year, int month, int dayOfMonth)
        {
            DatePicker = new DatePicker(context);
            DatePicker.UpdateDate(year, month, dayOfMonth);
            SetView(DatePicker);
            SetButton((int)DialogButtonType.Positive, Res.GetString(Android.Resource.String.Ok), (s, e) => ReportDate());
            SetButton((int)DialogButtonType.Negative, Res.GetString(Android.Resource.String.Cancel), (s, e) => Cancel());
        }

        public void UpdateDate(int year, int month, int dayOfMonth)
        {
            DatePicker.UpdateDate(year, month, dayOfMonth);
        }

        /// <summary>The device sets a date and confirms (month 1-12 as people write it).</summary>
        public void SetDateAndConfirm(int year, int month, int day)
        {
            DatePicker.UpdateDate(year, month - 1, day);
            ClickButton(DialogButtonType.Positive);
        }

        void ReportDate()
        {
            int year = DatePicker.Year;
            int month = DatePicker.Month;
            int day = DatePicker.DayOfMonth;
            listener?.OnDateSet(DatePicker, year, month, day);
            handler?.Invoke(this, new DateSetEventArgs(DatePicker, year, month, day));
        }

        public partial interface IOnDateSetListener : IJavaObject
        {
            void OnDateSet(DatePicker view, int year, int month, int dayOfMonth);
        }

        public partial class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(DatePicker view, int year, int monthOfYear, int dayOfMonth)
            {
                View = view;
                Year = year;
                MonthOfYear = monthOfYear;
                DayOfMonth = dayOfMonth;
            }

            public DatePicker View { get; }
            public int Year { get; }
            public int MonthOfYear { get; }
            public int DayOfMonth { get; }

            /// <summary>The picked date (Android months count from 0).</summary>
            public DateTime Date => new DateTime(Year, MonthOfYear + 1, DayOfMonth);
        }
    }

    /// <summary>A dialog holding an hour and minute; the positive button reports them to its listener.</summary>
    public partial class TimePickerDialog : AlertDialog
    {
        readonly IOnTimeSetListener listener;
        readonly EventHandler<TimeSetEventArgs> handler;

        public TimePickerDialog(Context context, IOnTimeSetListener listener, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            this.listener = listener;
            Init(hourOfDay, minute, is24HourView);
        }

        public TimePickerDialog(Context context, int themeResId, IOnTimeSetListener listener, int hourOfDay, int minute, bool is24HourView) : base(context, themeResId)
        {
            this.listener = listener;
            Init(hourOfDay, minute, is24HourView);
        }

        public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            handler = callBack;
            Init(hourOfDay, minute, is24HourView);
        }

        public TimePickerDialog(Context context, int themeResId, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : base(context, themeResId)
        {
            handler = callBack;
            Init(hourOfDay, minute, is24HourView);
        }

        public int HourOfDay { get; private set; }

        public int Minute { get; private set; }

        public bool Is24HourView { get; private set; }

        /// <summary>
        /// No TimePicker view is created or set on this dialog in this stub, unlike Android's
        /// TimePickerDialog, which shows one; the hour and minute live only in these properties.
        /// </summary>
        void Init(int hourOfDay, int minute, bool is24HourView)
        {
            HourOfDay = hourOfDay;
            Minute = minute;
            Is24HourView = is24HourView;
            SetButton((int)DialogButtonType.Positive, Res.GetString(Android.Resource.String.Ok), (s, e) => ReportTime());
            SetButton((int)DialogButtonType.Negative, Res.GetString(Android.Resource.String.Cancel), (s, e) => Cancel());
        }

        public void UpdateTime(int hourOfDay, int minuteOfHour)
        {
            HourOfDay = hourOfDay;
            Minute = minuteOfHour;
        }

        /// <summary>The device sets a time and confirms.</summary>
        public void SetTimeAndConfirm(int hourOfDay, int minute)
        {
            UpdateTime(hourOfDay, minute);
            ClickButton(DialogButtonType.Positive);
        }

        void ReportTime()
        {
            // The view argument is null in this stub; Android passes the dialog's TimePicker.
            listener?.OnTimeSet(null, HourOfDay, Minute);
            handler?.Invoke(this, new TimeSetEventArgs(null, HourOfDay, Minute));
        }

        public partial interface IOnTimeSetListener : IJavaObject
        {
            void OnTimeSet(TimePicker view, int hourOfDay, int minute);
        }

        public partial class TimeSetEventArgs : EventArgs
        {
            public TimeSetEventArgs(TimePicker view, int hourOfDay, int minute)
            {
                View = view;
                HourOfDay = hourOfDay;
                Minute = minute;
            }

            public TimePicker View { get; }
            public int HourOfDay { get; }
            public int Minute { get; }
        }
    }
}

namespace Android.Support.V7.App
{
    /// <summary>The support library's AlertDialog: the same as the framework's (AlertDialogBase), in its own namespace.</summary>
    public partial class AlertDialog : AlertDialogBase
    {
        protected AlertDialog(Context context) : base(context)
        {
        }

        protected AlertDialog(Context context, int themeResId) : base(context, themeResId)
        {
        }

        public partial class Builder : AlertBuilderBase<Builder, AlertDialog>
        {
            public Builder(Context context) : base(context)
            {
            }

            /// <summary>
            /// The theme is dropped here as well; the support library's builder applies it to the
            /// dialog it creates.
            /// </summary>
            public Builder(Context context, int themeResId) : base(context)
            {
            }

            internal override AlertDialog NewDialog() => new AlertDialog(Context);
        }
    }
}

namespace AndroidStandIn
{
    /// <summary>The framework and the support (v7) AlertDialog: their parts (AlertParts) as the app sets and the device reads them.</summary>
    public abstract partial class AlertDialogBase : Android.App.Dialog, IAlertDialog
    {
        readonly AlertParts parts;

        protected AlertDialogBase(Context context) : base(context)
        {
            parts = new AlertParts(this, context);
        }

        protected AlertDialogBase(Context context, int themeResId) : base(context, themeResId)
        {
            parts = new AlertParts(this, context);
        }

        protected AlertDialogBase(Context context, bool cancelable, IDialogInterfaceOnCancelListener cancelListener) : base(context, cancelable, cancelListener)
        {
            parts = new AlertParts(this, context);
        }

        public AlertParts Parts => parts;

        public string Title => parts.Title;
        public string Message => parts.Message;
        public IList<string> Items => parts.Items;
        public View CustomView => parts.CustomView;
        public ListView ListView => parts.ListView;

        public override void SetTitle(int titleId) { base.SetTitle(titleId); parts.Title = TitleText; }
        public override void SetTitle(Java.Lang.ICharSequence title) { base.SetTitle(title); parts.Title = TitleText; }
        public new void SetTitle(string title) { base.SetTitle(title); parts.Title = title; }
        public void SetMessage(string message) => parts.Message = message;
        public void SetMessage(Java.Lang.ICharSequence message) => parts.Message = message?.ToString();
        public void SetView(View view) => parts.CustomView = view;
        public void SetIcon(int iconId) => parts.Icon = iconId;
        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler) => parts.SetButton(whichButton, text, handler);
        public void SetButton(int whichButton, Java.Lang.ICharSequence text, EventHandler<DialogClickEventArgs> handler) => parts.SetButton(whichButton, text?.ToString(), handler);

        public Button GetButton(int whichButton)
        {
            EnsureCreated();
            return parts.ButtonView(whichButton);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            parts.Install();
        }

        public bool ClickButton(DialogButtonType which) => parts.Click((int)which);
        public bool ClickItem(int position) => parts.ClickItem(position);
    }

    /// <summary>The framework and the support (v7) AlertDialog.Builder: collects an AlertParts.Spec, applies it to a new dialog.</summary>
    public abstract partial class AlertBuilderBase<TBuilder, TDialog> : Java.Lang.Object
        where TBuilder : AlertBuilderBase<TBuilder, TDialog>
        where TDialog : AlertDialogBase
    {
        readonly Context context;
        readonly AlertParts.Spec spec = new AlertParts.Spec();

        internal AlertBuilderBase(Context context)
        {
            this.context = context;
        }

        internal abstract TDialog NewDialog();

        public Context Context => context;

        TBuilder Self => (TBuilder)this;

        TBuilder Button(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler) { spec.Button(which, text, handler); return Self; }

        public TBuilder SetTitle(string title) { spec.Title = title; return Self; }
        public TBuilder SetTitle(int titleId) { spec.Title = Res.GetString(titleId); return Self; }
        public TBuilder SetTitle(Java.Lang.ICharSequence title) { spec.Title = title?.ToString(); return Self; }
        public TBuilder SetCustomTitle(View view) { spec.CustomTitle = view; return Self; }
        public TBuilder SetMessage(string message) { spec.Message = message; return Self; }
        public TBuilder SetMessage(int messageId) { spec.Message = Res.GetString(messageId); return Self; }
        public TBuilder SetMessage(Java.Lang.ICharSequence message) { spec.Message = message?.ToString(); return Self; }
        public TBuilder SetIcon(int iconId) { spec.Icon = iconId; return Self; }
        /// <summary>
        /// Ignored in this stub; Android's builder puts the drawable in the dialog's title.
        /// </summary>
        public TBuilder SetIcon(Android.Graphics.Drawables.Drawable icon) { return Self; }
        public TBuilder SetView(View view) { spec.View = view; return Self; }
        public TBuilder SetView(int layoutResId) { spec.ViewLayout = layoutResId; return Self; }
        public TBuilder SetCancelable(bool cancelable) { spec.Cancelable = cancelable; return Self; }
        public TBuilder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { spec.SetItems(items, handler); return Self; }
        public TBuilder SetItems(Java.Lang.ICharSequence[] items, EventHandler<DialogClickEventArgs> handler) { spec.SetItems(items?.Select(i => i?.ToString()).ToArray(), handler); return Self; }
        public TBuilder SetItems(int itemsId, EventHandler<DialogClickEventArgs> handler) { spec.SetItems(Res.GetStringArray(itemsId), handler); return Self; }
        public TBuilder SetItems(string[] items, IDialogInterfaceOnClickListener listener) { spec.SetItems(items, spec.Wrap(listener)); return Self; }
        public TBuilder SetAdapter(IListAdapter adapter, EventHandler<DialogClickEventArgs> handler) { spec.Adapter = adapter; spec.ItemHandler = handler; return Self; }
        /// <summary>
        /// Android shows these items with radio buttons and checks checkedItem; in this stub they
        /// are laid out as plain TextViews, and CheckedItem only records the last tapped position.
        /// </summary>
        public TBuilder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler) { spec.SetItems(items, handler); spec.CheckedItem = checkedItem; return Self; }
        public TBuilder SetSingleChoiceItems(int itemsId, int checkedItem, EventHandler<DialogClickEventArgs> handler) { spec.SetItems(Res.GetStringArray(itemsId), handler); spec.CheckedItem = checkedItem; return Self; }
        public TBuilder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Positive, text, handler);
        public TBuilder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Positive, Res.GetString(textId), handler);
        public TBuilder SetPositiveButton(Java.Lang.ICharSequence text, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Positive, text?.ToString(), handler);
        public TBuilder SetPositiveButton(string text, IDialogInterfaceOnClickListener listener) => Button(DialogButtonType.Positive, text, spec.Wrap(listener));
        public TBuilder SetPositiveButton(int textId, IDialogInterfaceOnClickListener listener) => Button(DialogButtonType.Positive, Res.GetString(textId), spec.Wrap(listener));
        public TBuilder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Negative, text, handler);
        public TBuilder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Negative, Res.GetString(textId), handler);
        public TBuilder SetNegativeButton(Java.Lang.ICharSequence text, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Negative, text?.ToString(), handler);
        public TBuilder SetNegativeButton(string text, IDialogInterfaceOnClickListener listener) => Button(DialogButtonType.Negative, text, spec.Wrap(listener));
        public TBuilder SetNegativeButton(int textId, IDialogInterfaceOnClickListener listener) => Button(DialogButtonType.Negative, Res.GetString(textId), spec.Wrap(listener));
        public TBuilder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Neutral, text, handler);
        public TBuilder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Neutral, Res.GetString(textId), handler);
        public TBuilder SetNeutralButton(Java.Lang.ICharSequence text, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Neutral, text?.ToString(), handler);
        public TBuilder SetOnCancelListener(IDialogInterfaceOnCancelListener listener) { spec.CancelListener = listener; return Self; }
        public TBuilder SetOnDismissListener(IDialogInterfaceOnDismissListener listener) { spec.DismissListener = listener; return Self; }

        public TDialog Create()
        {
            var dialog = NewDialog();
            spec.ApplyTo(dialog, dialog.Parts);
            return dialog;
        }

        public TDialog Show()
        {
            TDialog dialog = Create();
            dialog.Show();
            return dialog;
        }
    }
    /// <summary>What the device reads and taps on an alert dialog (framework or support).</summary>
    public partial interface IAlertDialog
    {
        string Title { get; }
        string Message { get; }
        IList<string> Items { get; }
        View CustomView { get; }
        AlertParts Parts { get; }
        bool ClickButton(Android.Content.DialogButtonType which);
        bool ClickItem(int position);
    }

    /// <summary>An alert dialog's title, message, items, custom view and three buttons, laid out as views in the dialog's window.</summary>
    public partial class AlertParts : Java.Lang.Object, View.IOnClickListener
    {
        readonly Android.App.Dialog dialog;
        readonly Context context;
        readonly Dictionary<int, string> buttonTexts = new Dictionary<int, string>();
        readonly Dictionary<int, EventHandler<DialogClickEventArgs>> handlers = new Dictionary<int, EventHandler<DialogClickEventArgs>>();
        readonly Dictionary<int, Button> buttons = new Dictionary<int, Button>();
        readonly List<TextView> itemViews = new List<TextView>();
        bool installed;

        internal AlertParts(Android.App.Dialog dialog, Context context)
        {
            this.dialog = dialog;
            this.context = context;
        }

        public string Title { get; internal set; }
        public string Message { get; internal set; }
        public int Icon { get; internal set; }
        public View CustomView { get; internal set; }
        public View CustomTitle { get; internal set; }
        public IList<string> Items { get; internal set; } = new List<string>();
        public IListAdapter Adapter { get; internal set; }
        public int CheckedItem { get; internal set; } = -1;
        public ListView ListView { get; private set; }
        internal EventHandler<DialogClickEventArgs> ItemHandler { get; set; }

        /// <summary>The buttons set: which (DialogButtonType as int) → text.</summary>
        public IDictionary<int, string> Buttons => buttonTexts;

        internal void SetButton(int which, string text, EventHandler<DialogClickEventArgs> handler)
        {
            buttonTexts[which] = text;
            handlers[which] = handler;
            if (installed && !buttons.ContainsKey(which))
            {
                AddButton(which);
            }
            else if (buttons.TryGetValue(which, out Button view))
            {
                view.Text = text;
            }
        }

        internal Button ButtonView(int which)
        {
            Button button;
            return buttons.TryGetValue(which, out button) ? button : null;
        }

        /// <summary>Taps a button: runs its handler, then dismisses (as Android's AlertController does).</summary>
        public bool Click(int which)
        {
            Button button = ButtonView(which);
            if (button != null)
            {
                return button.PerformClick();
            }
            if (!buttonTexts.ContainsKey(which))
            {
                return false;
            }
            RunButton(which);
            return true;
        }

        void RunButton(int which)
        {
            EventHandler<DialogClickEventArgs> handler;
            handlers.TryGetValue(which, out handler);
            handler?.Invoke(dialog, new DialogClickEventArgs(which));
            dialog.Dismiss();
        }

        /// <summary>Taps item n of the list: runs the item handler, then dismisses (not for single-choice lists).</summary>
        public bool ClickItem(int position)
        {
            int count = Adapter != null ? Adapter.Count : Items.Count;
            if (position < 0 || position >= count)
            {
                return false;
            }
            ItemHandler?.Invoke(dialog, new DialogClickEventArgs(position));
            if (CheckedItem >= 0)
            {
                CheckedItem = position;
            }
            else
            {
                dialog.Dismiss();
            }
            return true;
        }

        /// <summary>Lays the parts out as views in the dialog's window (title, message, items, custom view, buttons).</summary>
        internal void Install()
        {
            if (installed)
            {
                return;
            }
            installed = true;
            var root = new LinearLayout(context);
            root.Orientation = Orientation.Vertical;
            if (CustomTitle != null)
            {
                Detach(CustomTitle);
                root.AddView(CustomTitle);
            }
            else if (Title != null)
            {
                root.AddView(new TextView(context) { Text = Title });
            }
            if (Message != null)
            {
                root.AddView(new TextView(context) { Text = Message });
            }
            if (Adapter != null)
            {
                ListView = new ListView(context);
                ListView.Adapter = Adapter;
                ListView.ItemClick += (s, e) => ClickItem(e.Position);
                root.AddView(ListView);
            }
            for (int i = 0; i < Items.Count; i++)
            {
                int position = i;
                var item = new TextView(context) { Text = Items[i] };
                item.Click += (s, e) => ClickItem(position);
                itemViews.Add(item);
                root.AddView(item);
            }
            if (CustomView != null)
            {
                Detach(CustomView);
                root.AddView(CustomView);
            }
            foreach (int which in new[] { (int)DialogButtonType.Positive, (int)DialogButtonType.Negative, (int)DialogButtonType.Neutral })
            {
                if (buttonTexts.ContainsKey(which))
                {
                    AddButton(which, root);
                }
            }
            dialog.Window.SetContentView(root);
            buttonsRoot = root;
        }

        ViewGroup buttonsRoot;

        void AddButton(int which, ViewGroup root = null)
        {
            var button = new Button(context) { Text = buttonTexts[which] };
            button.Id = which == (int)DialogButtonType.Positive ? 0x01020019 : which == (int)DialogButtonType.Negative ? 0x0102001a : 0x0102001b;
            // as AlertController's button handler: a listener, which the app's own Click, once set, replaces
            button.SetOnClickListener(this);
            buttons[which] = button;
            (root ?? buttonsRoot)?.AddView(button);
        }

        public void OnClick(View v)
        {
            RunButton(buttons.First(b => b.Value == v).Key);
        }

        static void Detach(View view)
        {
            (view.Parent as ViewGroup)?.RemoveView(view);
        }

        /// <summary>What an AlertDialog.Builder collects.</summary>
        internal sealed class Spec
        {
            internal string Title;
            internal string Message;
            internal int Icon;
            internal View View;
            internal int ViewLayout;
            internal View CustomTitle;
            internal bool Cancelable = true;
            internal string[] Items;
            internal IListAdapter Adapter;
            internal EventHandler<DialogClickEventArgs> ItemHandler;
            internal int CheckedItem = -1;
            internal IDialogInterfaceOnCancelListener CancelListener;
            internal IDialogInterfaceOnDismissListener DismissListener;
            readonly List<Tuple<DialogButtonType, string, EventHandler<DialogClickEventArgs>>> buttons = new List<Tuple<DialogButtonType, string, EventHandler<DialogClickEventArgs>>>();

            internal void SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
            {
                Items = items;
                ItemHandler = handler;
            }

            internal void Button(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler)
            {
                buttons.RemoveAll(b => b.Item1 == which);
                buttons.Add(Tuple.Create(which, text, handler));
            }

            internal EventHandler<DialogClickEventArgs> Wrap(IDialogInterfaceOnClickListener listener)
            {
                if (listener == null)
                {
                    return null;
                }
                return (sender, e) => listener.OnClick(sender as IDialogInterface, e.Which);
            }

            internal void ApplyTo(Android.App.Dialog dialog, AlertParts parts)
            {
                parts.Title = Title;
                dialog.SetTitle(Title);
                parts.Title = Title;
                parts.Message = Message;
                parts.Icon = Icon;
                parts.CustomTitle = CustomTitle;
                parts.CustomView = View ?? (ViewLayout != 0 ? LayoutInflater.From(dialog.Context).Inflate(ViewLayout, null) : null);
                parts.Items = Items == null ? new List<string>() : Items.ToList();
                parts.Adapter = Adapter;
                parts.ItemHandler = ItemHandler;
                parts.CheckedItem = CheckedItem;
                foreach (var button in buttons)
                {
                    parts.SetButton((int)button.Item1, button.Item2, button.Item3);
                }
                dialog.SetCancelable(Cancelable);
                if (CancelListener != null)
                {
                    dialog.SetOnCancelListener(CancelListener);
                }
                if (DismissListener != null)
                {
                    dialog.SetOnDismissListener(DismissListener);
                }
            }
        }
    }

    public static partial class Host
    {
        /// <summary>Dialogs of a destroyed activity go with it (Android reports a leaked window).</summary>
        internal static void ForgetDialogsOf(Android.App.Activity activity)
        {
            lock (Dialogs)
            {
                Dialogs.RemoveAll(d => d.Context == activity || d.OwnerActivity == activity);
            }
        }
    }
}
