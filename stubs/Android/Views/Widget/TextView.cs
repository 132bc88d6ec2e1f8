// Stands in for Android.Widget.TextView and EditText (Xamarin.Android): text, hint, error, text events, editor actions.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using AndroidStandIn;

namespace Android.Widget
{
    [JavaName("android.widget.TextView")]
    public partial class TextView : View
    {
        Java.Lang.ICharSequence text = new Java.Lang.String("");
        Java.Lang.ICharSequence hint;
        Java.Lang.ICharSequence error;
        int selectionStart;
        int selectionEnd;
        readonly List<ITextWatcher> watchers = new List<ITextWatcher>();
        IInputFilter[] filters = new IInputFilter[0];
        IOnEditorActionListener editorActionListener;
        EventHandler<EditorActionEventArgs> editorActionHandlers;
        bool settingText;

        public TextView(Context context) : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs) : this(context, attrs, 0)
        {
        }

        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, 0)
        {
        }

        public TextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            ApplyTextAttributes(attrs as XmlAttributeSet);
        }

        protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        void ApplyTextAttributes(XmlAttributeSet attrs)
        {
            if (attrs == null)
            {
                return;
            }
            string value = AttrText(attrs, "text");
            if (value != null)
            {
                text = new Java.Lang.String(value);
                selectionStart = selectionEnd = 0;
            }
            value = AttrText(attrs, "hint");
            if (value != null)
            {
                hint = new Java.Lang.String(value);
            }
            value = attrs.Get("inputType");
            if (!string.IsNullOrEmpty(value))
            {
                InputType = ParseInputType(value);
            }
            value = attrs.Get("imeOptions");
            if (!string.IsNullOrEmpty(value))
            {
                ImeOptions = ParseImeOptions(value);
            }
            value = attrs.Get("maxLength");
            if (!string.IsNullOrEmpty(value) && int.TryParse(Res.Resolve(value), out int maxLength))
            {
                MaxLength = maxLength;
            }
            MaxLines = AttrInt(attrs, "maxLines", MaxLines);
            if (AttrBool(attrs, "singleLine", false))
            {
                MaxLines = 1;
            }
            value = attrs.Get("textIsSelectable");
            if (value == "true")
            {
                TextIsSelectable = true;
            }
        }

        static InputTypes ParseInputType(string value)
        {
            InputTypes result = 0;
            foreach (string part in value.Split('|'))
            {
                switch (part.Trim())
                {
                    case "text":
                        result |= InputTypes.ClassText;
                        break;
                    case "textCapCharacters":
                        result |= InputTypes.ClassText | InputTypes.TextFlagCapCharacters;
                        break;
                    case "textCapWords":
                        result |= InputTypes.ClassText | InputTypes.TextFlagCapWords;
                        break;
                    case "textCapSentences":
                        result |= InputTypes.ClassText | InputTypes.TextFlagCapSentences;
                        break;
                    case "textMultiLine":
                        result |= InputTypes.ClassText | InputTypes.TextFlagMultiLine;
                        break;
                    case "textEmailAddress":
                        result |= InputTypes.ClassText | InputTypes.TextVariationEmailAddress;
                        break;
                    case "textPassword":
                        result |= InputTypes.ClassText | InputTypes.TextVariationPassword;
                        break;
                    case "textPersonName":
                        result |= InputTypes.ClassText | InputTypes.TextVariationPersonName;
                        break;
                    case "textPostalAddress":
                        result |= InputTypes.ClassText | InputTypes.TextVariationPostalAddress;
                        break;
                    case "number":
                        result |= InputTypes.ClassNumber;
                        break;
                    case "numberDecimal":
                        result |= InputTypes.ClassNumber | InputTypes.NumberFlagDecimal;
                        break;
                    case "numberSigned":
                        result |= InputTypes.ClassNumber | InputTypes.NumberFlagSigned;
                        break;
                    case "numberPassword":
                        result |= InputTypes.ClassNumber | InputTypes.NumberVariationPassword;
                        break;
                    case "phone":
                        result |= InputTypes.ClassPhone;
                        break;
                    case "date":
                        result |= InputTypes.ClassDatetime | InputTypes.DatetimeVariationDate;
                        break;
                    case "time":
                        result |= InputTypes.ClassDatetime | InputTypes.DatetimeVariationTime;
                        break;
                    case "datetime":
                        result |= InputTypes.ClassDatetime;
                        break;
                    case "none":
                        break;
                    default:
                        result |= InputTypes.ClassText;
                        break;
                }
            }
            return result;
        }

        static ImeAction ParseImeOptions(string value)
        {
            foreach (string part in value.Split('|'))
            {
                switch (part.Trim())
                {
                    case "actionDone":
                        return ImeAction.Done;
                    case "actionNext":
                        return ImeAction.Next;
                    case "actionSearch":
                        return ImeAction.Search;
                    case "actionSend":
                        return ImeAction.Send;
                    case "actionGo":
                        return ImeAction.Go;
                    case "actionPrevious":
                        return ImeAction.Previous;
                    case "actionNone":
                        return ImeAction.None;
                }
            }
            return ImeAction.Unspecified;
        }

        internal virtual bool IsEditable => false;

        // ---- text ----

        public string Text
        {
            get => text?.ToString() ?? "";
            set => SetTextValue(new Java.Lang.String(value ?? ""));
        }

        public Java.Lang.ICharSequence TextFormatted
        {
            get => text;
            set => SetTextValue(value ?? new Java.Lang.String(""));
        }

        public int Length()
        {
            return Text.Length;
        }

        public void SetText(int resid)
        {
            SetTextValue(new Java.Lang.String(Res.GetString(resid) ?? ""));
        }

        public void SetText(string text)
        {
            Text = text;
        }

        public void SetText(Java.Lang.ICharSequence text)
        {
            TextFormatted = text;
        }

        public void SetText(Java.Lang.ICharSequence text, BufferType type)
        {
            TextFormatted = text;
        }

        public void SetText(string text, BufferType type)
        {
            Text = text;
        }

        public void SetText(char[] text, int start, int len)
        {
            Text = new string(text, start, len);
        }

        public void SetText(int resid, BufferType type)
        {
            SetText(resid);
        }

        public void Append(string text)
        {
            Text = Text + text;
        }

        public void Append(Java.Lang.ICharSequence text)
        {
            Text = Text + text?.ToString();
        }

        public enum BufferType
        {
            Normal = 0,
            Spannable = 1,
            Editable = 2,
        }

        /// <summary>Sets the text as Android's setText does: input filters (editable fields), then before/on/after text change watchers.</summary>
        void SetTextValue(Java.Lang.ICharSequence value)
        {
            string old = text?.ToString() ?? "";
            string s = value.ToString();
            // Only an editable field runs the input filters on a whole-text set in this stub,
            // unlike Android, where setText runs the filters for any TextView.
            if (IsEditable && filters.Length > 0)
            {
                string filtered = TextFilters.Apply(filters, s, "", 0, 0);
                if (filtered != s)
                {
                    s = filtered;
                    value = new Java.Lang.String(s);
                }
            }
            if (IsEditable && MaxLength >= 0 && s.Length > MaxLength)
            {
                s = s.Substring(0, MaxLength);
                value = new Java.Lang.String(s);
            }
            bool notify = !settingText;
            settingText = true;
            try
            {
                if (notify)
                {
                    SendBeforeTextChanged(old, 0, old.Length, s.Length);
                }
                text = value;
                selectionStart = selectionEnd = 0;
                if (notify)
                {
                    SendOnTextChanged(s, 0, old.Length, s.Length);
                    SendAfterTextChanged();
                }
            }
            finally
            {
                if (notify)
                {
                    settingText = false;
                }
            }
            OnTextChanged(value, 0, old.Length, s.Length);
        }

        /// <summary>Replaces the selection with typed text (the input connection's commit), raising the text events.</summary>
        internal void ReplaceSelection(string typed)
        {
            string old = Text;
            int start = Math.Min(Math.Min(selectionStart, selectionEnd), old.Length);
            int end = Math.Min(Math.Max(selectionStart, selectionEnd), old.Length);
            EditText(old, start, end, typed);
        }

        internal void DeleteAroundCursor(int before, int after)
        {
            string old = Text;
            int cursor = Math.Min(Math.Max(selectionStart, 0), old.Length);
            int start = Math.Max(0, cursor - before);
            int end = Math.Min(old.Length, cursor + after);
            EditText(old, start, end, "");
        }

        void EditText(string old, int start, int end, string replacement)
        {
            if (replacement.Length > 0)
            {
                var typingFilters = new List<IInputFilter>(filters);
                if (KeyListener is IInputFilter keyFilter)
                {
                    typingFilters.Add(keyFilter);
                }
                if (typingFilters.Count > 0)
                {
                    replacement = TextFilters.Apply(typingFilters, replacement, old, start, end);
                }
            }
            if (start == end && replacement.Length == 0)
            {
                return;
            }
            string s = old.Substring(0, start) + replacement + old.Substring(end);
            if (MaxLength >= 0 && s.Length > MaxLength)
            {
                return;
            }
            SendBeforeTextChanged(old, start, end - start, replacement.Length);
            text = new Java.Lang.String(s);
            selectionStart = selectionEnd = start + replacement.Length;
            SendOnTextChanged(s, start, end - start, replacement.Length);
            SendAfterTextChanged();
            OnTextChanged(text, start, end - start, replacement.Length);
        }

        protected virtual void OnTextChanged(Java.Lang.ICharSequence text, int start, int lengthBefore, int lengthAfter)
        {
        }

        void SendBeforeTextChanged(string old, int start, int count, int after)
        {
            ITextWatcher[] list;
            lock (watchers)
            {
                list = watchers.ToArray();
            }
            var chars = new Java.Lang.String(old);
            foreach (ITextWatcher w in list)
            {
                w.BeforeTextChanged(chars, start, count, after);
            }
            BeforeTextChanged?.Invoke(this, new TextChangedEventArgs(chars, start, count, after));
        }

        void SendOnTextChanged(string now, int start, int before, int count)
        {
            ITextWatcher[] list;
            lock (watchers)
            {
                list = watchers.ToArray();
            }
            var chars = new Java.Lang.String(now);
            foreach (ITextWatcher w in list)
            {
                w.OnTextChanged(chars, start, before, count);
            }
            TextChanged?.Invoke(this, new TextChangedEventArgs(chars, start, before, count));
        }

        void SendAfterTextChanged()
        {
            ITextWatcher[] list;
            lock (watchers)
            {
                list = watchers.ToArray();
            }
            if (list.Length == 0 && AfterTextChanged == null)
            {
                return;
            }
            IEditable editable = EditableText ?? new SpannableStringBuilder(Text);
            foreach (ITextWatcher w in list)
            {
                w.AfterTextChanged(editable);
            }
            AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(editable));
        }

        public event EventHandler<TextChangedEventArgs> BeforeTextChanged;

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public void AddTextChangedListener(ITextWatcher watcher)
        {
            lock (watchers)
            {
                watchers.Add(watcher);
            }
        }

        public void RemoveTextChangedListener(ITextWatcher watcher)
        {
            lock (watchers)
            {
                watchers.Remove(watcher);
            }
        }

        /// <summary>The editable text (EditText only; null for a plain TextView).</summary>
        public virtual IEditable EditableText => IsEditable ? new SpannableStringBuilder(Text) : null;

        // ---- hint, error ----

        public string Hint
        {
            get => hint?.ToString();
            set => hint = value == null ? null : new Java.Lang.String(value);
        }

        public Java.Lang.ICharSequence HintFormatted
        {
            get => hint;
            set => hint = value;
        }

        public void SetHint(int resid)
        {
            Hint = Res.GetString(resid);
        }

        public string Error
        {
            get => error?.ToString();
            set => error = value == null ? null : new Java.Lang.String(value);
        }

        public Java.Lang.ICharSequence ErrorFormatted
        {
            get => error;
            set => error = value;
        }

        public Drawable ErrorIcon { get; private set; }

        public void SetError(string error)
        {
            Error = error;
        }

        public void SetError(string error, Drawable icon)
        {
            Error = error;
            ErrorIcon = icon;
        }

        public void SetError(Java.Lang.ICharSequence error)
        {
            ErrorFormatted = error;
        }

        public void SetError(Java.Lang.ICharSequence error, Drawable icon)
        {
            ErrorFormatted = error;
            ErrorIcon = icon;
        }

        // ---- selection ----

        public int SelectionStart => selectionStart;

        public int SelectionEnd => selectionEnd;

        public bool HasSelection => selectionStart != selectionEnd;

        internal void SetSelectionRange(int start, int stop)
        {
            int length = Text.Length;
            if (start < 0 || start > length || stop < 0 || stop > length)
            {
                // This stub throws ArgumentOutOfRangeException for a position past the text,
                // unlike Android, which throws IndexOutOfBoundsException.
                throw new ArgumentOutOfRangeException(nameof(start), "setSpan (" + start + " ... " + stop + ") ends beyond length " + length);
            }
            selectionStart = start;
            selectionEnd = stop;
        }

        // ---- input ----

        public virtual InputTypes InputType { get; set; }

        public virtual ImeAction ImeOptions { get; set; }

        public virtual IKeyListener KeyListener { get; set; }

        public virtual IMovementMethod MovementMethod { get; set; }

        public int MaxLength { get; private set; } = -1;

        public virtual void SetFilters(IInputFilter[] filters)
        {
            this.filters = filters ?? new IInputFilter[0];
            foreach (IInputFilter f in this.filters)
            {
                if (f is InputFilterLengthFilter length)
                {
                    MaxLength = length.Max;
                }
            }
        }

        public virtual IInputFilter[] GetFilters()
        {
            return filters;
        }

        public bool ShowSoftInputOnFocus { get; set; } = true;

        public bool TextIsSelectable { get; set; }

        public void SetTextIsSelectable(bool selectable)
        {
            TextIsSelectable = selectable;
        }

        public virtual IInputConnection OnCreateInputConnection(EditorInfo outAttrs)
        {
            if (!IsEditable)
            {
                return null;
            }
            if (outAttrs != null)
            {
                outAttrs.InputType = InputType;
                outAttrs.ImeOptions = ImeOptions;
                outAttrs.InitialSelStart = selectionStart;
                outAttrs.InitialSelEnd = selectionEnd;
            }
            return new BaseInputConnection(this, true);
        }

        // ---- editor action ----

        public interface IOnEditorActionListener : IJavaObject
        {
            bool OnEditorAction(TextView v, [GeneratedEnum] ImeAction actionId, KeyEvent e);
        }

        public partial class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e)
            {
                Handled = handled;
                ActionId = actionId;
                Event = e;
            }

            public bool Handled { get; set; }

            public ImeAction ActionId { get; private set; }

            public KeyEvent Event { get; private set; }
        }

        public event EventHandler<EditorActionEventArgs> EditorAction
        {
            add
            {
                editorActionListener = null;
                editorActionHandlers += value;
            }
            remove
            {
                editorActionHandlers -= value;
            }
        }

        public void SetOnEditorActionListener(IOnEditorActionListener l)
        {
            editorActionHandlers = null;
            editorActionListener = l;
        }

        /// <summary>The keyboard's action key (Done, Next, Search …) pressed in this field: the listener or EditorAction handlers run; Next moves the focus on if unhandled.</summary>
        public virtual void OnEditorAction([GeneratedEnum] ImeAction actionCode)
        {
            if (editorActionListener != null)
            {
                if (editorActionListener.OnEditorAction(this, actionCode, null))
                {
                    return;
                }
            }
            else if (editorActionHandlers != null)
            {
                var args = new EditorActionEventArgs(true, actionCode, null);
                editorActionHandlers(this, args);
                if (args.Handled)
                {
                    return;
                }
            }
            // When no listener or handler consumes the action, this stub moves Next only to a
            // later shown, enabled EditText in tree order and clears focus on Done. Android
            // instead searches forward for any focusable view and hides the soft keyboard on Done
            // without clearing focus. This stub also does nothing for Previous, which Android
            // handles by searching backward.
            if (actionCode == ImeAction.Next)
            {
                View next = FindNextFocusable();
                next?.RequestFocus();
            }
            else if (actionCode == ImeAction.Done)
            {
                ClearFocus();
            }
        }

        View FindNextFocusable()
        {
            var all = new List<View>();
            Collect(RootView, all);
            int index = all.IndexOf(this);
            for (int i = index + 1; i < all.Count; i++)
            {
                if (all[i].IsShown && all[i].Enabled && all[i] is EditText)
                {
                    return all[i];
                }
            }
            return null;
        }

        static void Collect(View v, List<View> into)
        {
            into.Add(v);
            if (v is ViewGroup g)
            {
                for (int i = 0; i < g.ChildCount; i++)
                {
                    Collect(g.GetChildAt(i), into);
                }
            }
        }

        // ---- look (kept) ----

        public int CurrentTextColor { get; private set; } = Color.Black;

        public virtual void SetTextColor(Color color)
        {
            CurrentTextColor = color;
        }

        public virtual void SetTextColor(int color)
        {
            CurrentTextColor = color;
        }

        public virtual void SetHintTextColor(Color color)
        {
            CurrentHintTextColor = color;
        }

        public int CurrentHintTextColor { get; private set; }

        /// <summary>
        /// The link colour is ignored in this stub, unlike Android, which applies it to links in
        /// the text.
        /// </summary>
        public virtual void SetLinkTextColor(Color color)
        {
        }

        public Typeface Typeface { get; set; }

        public TypefaceStyle TypefaceStyle { get; private set; }

        public virtual void SetTypeface(Typeface tf)
        {
            Typeface = tf;
        }

        public virtual void SetTypeface(Typeface tf, [GeneratedEnum] TypefaceStyle style)
        {
            Typeface = tf;
            TypefaceStyle = style;
        }

        public float TextSize { get; set; } = 14f;

        public virtual void SetTextSize(float size)
        {
            TextSize = size;
        }

        public virtual void SetTextSize([GeneratedEnum] ComplexUnitType unit, float size)
        {
            // The unit is ignored and the size is stored as given in this stub, unlike Android,
            // which converts it by the unit.
            TextSize = size;
        }

        public virtual GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Start;

        public int MaxLines { get; set; } = int.MaxValue;

        public virtual void SetMaxLines(int maxLines)
        {
            MaxLines = maxLines;
        }

        public virtual void SetLines(int lines)
        {
            // Only MaxLines is set in this stub, unlike Android's setLines, which makes the view
            // exactly that many lines tall.
            MaxLines = lines;
        }

        public virtual void SetSingleLine(bool singleLine)
        {
            MaxLines = singleLine ? 1 : int.MaxValue;
        }

        public virtual void SetSingleLine()
        {
            SetSingleLine(true);
        }

        public virtual void SetAllCaps(bool allCaps)
        {
            AllCaps = allCaps;
        }

        public bool AllCaps { get; private set; }

        public virtual void SetTextAppearance(Context context, int resId)
        {
            // Only the resource id is recorded in this stub, unlike Android, which applies the
            // style's colour, size and typeface.
            TextAppearance = resId;
        }

        public virtual void SetTextAppearance(int resId)
        {
            TextAppearance = resId;
        }

        public int TextAppearance { get; private set; }

        public int CompoundDrawablePadding { get; set; }

        readonly Drawable[] compoundDrawables = new Drawable[4];

        public Drawable[] GetCompoundDrawables()
        {
            return (Drawable[])compoundDrawables.Clone();
        }

        public virtual void SetCompoundDrawables(Drawable left, Drawable top, Drawable right, Drawable bottom)
        {
            compoundDrawables[0] = left;
            compoundDrawables[1] = top;
            compoundDrawables[2] = right;
            compoundDrawables[3] = bottom;
        }

        public virtual void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom)
        {
            // The drawables are stored without having their bounds set, unlike Android, which sets
            // each one to its intrinsic size.
            SetCompoundDrawables(left, top, right, bottom);
        }

        public virtual void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom)
        {
            SetCompoundDrawables(StandInDrawables.FromResource(Context, left), StandInDrawables.FromResource(Context, top),
                StandInDrawables.FromResource(Context, right), StandInDrawables.FromResource(Context, bottom));
        }

        public virtual void SetCompoundDrawablesRelativeWithIntrinsicBounds(Drawable start, Drawable top, Drawable end, Drawable bottom)
        {
            // Start and end always map to left and right in this stub, unlike Android, which swaps
            // them in a right-to-left layout.
            SetCompoundDrawables(start, top, end, bottom);
        }

        public virtual void SetCompoundDrawablesRelativeWithIntrinsicBounds(int start, int top, int end, int bottom)
        {
            SetCompoundDrawablesWithIntrinsicBounds(start, top, end, bottom);
        }

        public override string ToString()
        {
            return base.ToString() + " \"" + Text + "\"";
        }
    }

    /// <summary>An editable text field: the device sets its Text (raising the text events).</summary>
    [JavaName("android.widget.EditText")]
    public partial class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }

        public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public EditText(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected EditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        internal override void OnStandInInit()
        {
            base.OnStandInInit();
            FocusableInTouchMode = true;
            Clickable = true;
            LongClickable = true;
            InputType = InputTypes.ClassText;
        }

        internal override bool IsEditable => true;

        public void SetSelection(int index)
        {
            SetSelectionRange(index, index);
        }

        public void SetSelection(int start, int stop)
        {
            SetSelectionRange(start, stop);
        }

        public void SelectAll()
        {
            SetSelectionRange(0, Text.Length);
        }

        public void ExtendSelection(int index)
        {
            SetSelectionRange(SelectionStart, index);
        }
    }

    [JavaName("android.widget.AutoCompleteTextView")]
    public partial class AutoCompleteTextView : EditText
    {
        IListAdapter adapter;

        public AutoCompleteTextView(Context context) : base(context)
        {
        }

        public AutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Threshold = AttrInt(attrs as XmlAttributeSet, "completionThreshold", 2);
        }

        protected AutoCompleteTextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Any value is kept as given in this stub, unlike Android, which raises a threshold of
        /// zero or less to 1.
        /// </summary>
        public int Threshold { get; set; } = 2;

        public IListAdapter Adapter => adapter;

        public void SetAdapter<T>(T adapter) where T : class, IListAdapter, IFilterable
        {
            this.adapter = adapter;
        }

        public void SetAdapter(IListAdapter adapter)
        {
            this.adapter = adapter;
        }

        protected override void OnTextChanged(Java.Lang.ICharSequence text, int start, int lengthBefore, int lengthAfter)
        {
            base.OnTextChanged(text, start, lengthBefore, lengthAfter);
            if (adapter is IFilterable filterable && text != null && text.ToString().Length >= Threshold)
            {
                filterable.Filter?.InvokeFilter(text);
            }
        }

        /// <summary>The suggestions shown: the adapter's items (after filtering), for the device.</summary>
        public IList<string> Suggestions
        {
            get
            {
                var list = new List<string>();
                if (adapter != null && Text.Length >= Threshold)
                {
                    for (int i = 0; i < adapter.Count; i++)
                    {
                        list.Add(adapter.GetItem(i)?.ToString());
                    }
                }
                return list;
            }
        }

        public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;

        /// <summary>A suggestion picked: its text goes into the field, then ItemClick runs.</summary>
        public void PerformCompletion(int position)
        {
            if (adapter == null || position < 0 || position >= adapter.Count)
            {
                return;
            }
            Java.Lang.Object item = adapter.GetItem(position);
            // The item's ToString goes into the field in this stub, unlike Android, which converts
            // the item through the adapter filter's convertResultToString.
            Text = item?.ToString() ?? "";
            ItemClick?.Invoke(this, new AdapterView.ItemClickEventArgs(null, null, position, adapter.GetItemId(position)));
        }

        /// <summary>
        /// This method does nothing in this stub, unlike Android, which closes the suggestion
        /// popup.
        /// </summary>
        public void DismissDropDown()
        {
        }

        /// <summary>
        /// This method does nothing in this stub, unlike Android, which shows the suggestion popup.
        /// </summary>
        public void ShowDropDown()
        {
        }
    }
}
