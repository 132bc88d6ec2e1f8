// Stands in for the phone: starts the app on the Android stand-in and plays the user's finger, the hardware and the outside apps.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Android.App;
using Android.Content;
using Android.Gms.Auth.Api.Phone;
using Android.Gms.Common.Apis;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using AndroidStandIn;

namespace SelmeTia.Device
{
    /// <summary>
    /// The device: Start makes the app's [Application] and starts its MainLauncher activity; Do runs one command on the
    /// main thread, waits until the app is idle and returns the screen. One per process (the stand-in's Host is static).
    /// </summary>
    public class Phone
    {
        int toastsShown;
        int snackbarsShown;
        int crashesShown;
        int externalsShown;
        readonly List<string> messages = new List<string>();

        public string DataDir { get; private set; }

        public string AppDir { get; private set; }

        /// <summary>The app's folder (SelmeTia.Droid): looked for upwards from the program's output, its source and the current folder.</summary>
        public static string FindAppDir()
        {
            foreach (string start in new[] { AppContext.BaseDirectory, Path.GetDirectoryName(SourceFile()), Environment.CurrentDirectory })
            {
                if (string.IsNullOrEmpty(start) || !Directory.Exists(start))
                {
                    continue;
                }
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    string candidate = Path.Combine(dir.FullName, "SelmeTia.Droid");
                    if (File.Exists(Path.Combine(candidate, "Properties", "AndroidManifest.xml")))
                    {
                        return candidate;
                    }
                }
            }
            throw new DirectoryNotFoundException("SelmeTia.Droid not found above " + AppContext.BaseDirectory + "; give --app DIR");
        }

        static string SourceFile([CallerFilePath] string path = null)
        {
            return path;
        }

        public void Start(string dataDir)
        {
            Start(dataDir, null);
        }

        /// <summary>Points HOME and XDG_DATA_HOME at the data folder, starts the app and launches its MainLauncher activity.</summary>
        public void Start(string dataDir, string appDir)
        {
            DataDir = Path.GetFullPath(dataDir);
            AppDir = Path.GetFullPath(appDir ?? FindAppDir());
            Directory.CreateDirectory(DataDir);
            // the app's own files folder: .NET's SpecialFolder.Personal is HOME's Documents, when it exists
            Directory.CreateDirectory(Path.Combine(DataDir, "Documents"));
            // before anything reads them: the app's databases and files live in the data folder, as on a phone
            Environment.SetEnvironmentVariable("HOME", DataDir);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataDir);
            // a phone set to Dutch: the app's threads format dates and numbers in nl-NL (the stand-in's Java formats follow)
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.GetCultureInfo("nl-NL");
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = CultureInfo.DefaultThreadCurrentCulture;
            // what an earlier start in this process left is not news to this one
            toastsShown = Host.Toasts.Count;
            snackbarsShown = Host.Snackbars.Count;
            crashesShown = Host.Crashes.Count;
            externalsShown = Host.ExternalIntents.Count;
            Assembly app = typeof(SelmeTia.Droid.Resource).Assembly;
            Host.Start(app, AppDir, DataDir);
            try
            {
                Host.Launch();
            }
            catch (Exception ex)
            {
                messages.Add("launch failed: " + ex.GetType().Name + ": " + ex.Message);
            }
            Host.WaitIdle();
        }

        /// <summary>Switches the phone off: the app's main thread stops.</summary>
        public void Stop()
        {
            Host.Stop();
        }

        /// <summary>The screen and what came since the last print (messages, toasts, snackbars, crashes, outside apps).</summary>
        public string Screen()
        {
            return Host.Run(() =>
            {
                var sb = new StringBuilder();
                sb.Append(SelmeTia.Device.Screen.Print());
                foreach (string message in messages)
                {
                    sb.AppendLine(message);
                }
                messages.Clear();
                lock (Host.Toasts)
                {
                    for (; toastsShown < Host.Toasts.Count; toastsShown++)
                    {
                        sb.AppendLine("toast: " + Host.Toasts[toastsShown]);
                    }
                }
                lock (Host.Snackbars)
                {
                    for (; snackbarsShown < Host.Snackbars.Count; snackbarsShown++)
                    {
                        sb.AppendLine("snackbar: " + Host.Snackbars[snackbarsShown]);
                    }
                }
                var shown = Android.Support.Design.Widget.Snackbar.Current;
                if (shown != null && shown.ActionText != null)
                {
                    sb.AppendLine("snackbar action: \"" + shown.ActionText + "\"");
                }
                lock (Host.Crashes)
                {
                    for (; crashesShown < Host.Crashes.Count; crashesShown++)
                    {
                        Exception crash = Host.Crashes[crashesShown];
                        sb.AppendLine("crash: " + crash.GetType().Name + ": " + crash.Message);
                    }
                }
                lock (Host.ExternalIntents)
                {
                    for (; externalsShown < Host.ExternalIntents.Count; externalsShown++)
                    {
                        sb.AppendLine("outside app: " + Host.ExternalIntents[externalsShown]);
                    }
                }
                lock (Host.PendingExternals)
                {
                    foreach (PendingExternal pending in Host.PendingExternals)
                    {
                        sb.AppendLine("waiting for an answer (answer ok FILE|cancel): " + pending.Intent);
                    }
                }
                return sb.ToString();
            });
        }

        /// <summary>Runs one command line on the main thread, waits until the app is idle and returns the screen (or the list asked for).</summary>
        public string Do(string command)
        {
            List<string> words = Split(command);
            if (words.Count == 0)
            {
                return Screen();
            }
            string verb = words[0].ToLowerInvariant();
            string rest = RestAfterFirstWord(command);
            try
            {
                switch (verb)
                {
                    case "notifications":
                        return Host.Run(ListNotifications);
                    case "alarms":
                        return Host.Run(ListAlarms);
                    case "screen":
                        return Screen();
                    case "quit":
                        return "";
                }
                Host.Run(() => Run(verb, words, rest));
            }
            catch (Exception ex)
            {
                messages.Add("error: " + (ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex).Message);
            }
            Host.WaitIdle();
            // a spinner shown: the user waits it out (work it stands for, such as a call to the server, can look quiet on a busy machine)
            for (int wait = 0; wait < 300 && Host.Run(() => Host.TopDialog is ProgressDialog dialog && dialog.IsShowing); wait++)
            {
                System.Threading.Thread.Sleep(100);
                Host.WaitIdle();
            }
            return Screen();
        }

        void Run(string verb, List<string> words, string rest)
        {
            switch (verb)
            {
                case "tap":
                    Tap(Arg(words, 1), command: rest);
                    break;
                case "type":
                    TypeText(Arg(words, 1), RestAfterFirstWord(rest));
                    break;
                case "item":
                    Item(Arg(words, 1), words.Count > 2 ? Number(words[2]) : -1, words.Count > 3 ? words[3] : null);
                    break;
                case "swipe":
                    Swipe(Arg(words, 1), Number(Arg(words, 2)));
                    break;
                case "menu":
                    Menu(Arg(words, 1));
                    break;
                case "back":
                    Host.Back();
                    break;
                case "open":
                    Host.OpenUri(Unquote(rest));
                    break;
                case "notification":
                    TapNotification(Number(Arg(words, 1)), words.Count > 2 ? words[2] : null);
                    break;
                case "alarm":
                    Host.FireAlarm(Number(Arg(words, 1)));
                    break;
                case "scan":
                    if (!Camera.Scan(Arg(words, 1)))
                    {
                        messages.Add("no camera is reading that code");
                    }
                    break;
                case "sms":
                    Sms(Unquote(rest));
                    break;
                case "fingerprint":
                    if (!Host.Fingerprint(Arg(words, 1) == "yes"))
                    {
                        messages.Add("nobody asked for a fingerprint");
                    }
                    break;
                case "answer":
                    Answer(words);
                    break;
                case "date":
                    SetDate(Arg(words, 1));
                    break;
                case "time":
                    SetTime(Arg(words, 1));
                    break;
                default:
                    throw new ArgumentException("unknown command " + verb + " (tap, type, item, swipe, menu, back, open, notifications, notification, alarms, alarm, scan, sms, fingerprint, answer, date, time, screen, quit)");
            }
        }

        // tap ID | tap "text": a view by id name or shown text (dialog buttons too), else a menu item by id name or title
        void Tap(string target, string command)
        {
            bool quoted = command.TrimStart().StartsWith("\"", StringComparison.Ordinal);
            View view = quoted ? null : SelmeTia.Device.Screen.FindById(target);
            view = view ?? SelmeTia.Device.Screen.FindByText(target);
            if (view != null)
            {
                Click(view);
                return;
            }
            var snackbar = Android.Support.Design.Widget.Snackbar.Current;
            if (snackbar != null && snackbar.ActionText != null && string.Equals(snackbar.ActionText, target, StringComparison.OrdinalIgnoreCase))
            {
                snackbar.PerformAction();
                return;
            }
            if (Host.TopDialog == null)
            {
                var bottom = SelmeTia.Device.Screen.FindNavigationItem(quoted ? null : target, target, out int navId);
                if (bottom != null)
                {
                    bottom.SelectItem(navId);
                    return;
                }
                IMenuItem item = SelmeTia.Device.Screen.FindMenuItem(Host.TopActivity?.OptionsMenu, quoted ? null : target, target);
                if (item != null)
                {
                    Host.SelectMenuItem(item.ItemId);
                    return;
                }
            }
            throw new ArgumentException("nothing to tap: " + target);
        }

        // a finger on a view: the view or its nearest ancestor that listens for clicks, a list item's click for an item of a list
        static void Click(View view)
        {
            // a finger on a text field gives it the focus (what a focus listener, such as a date field's, waits for);
            // as on Android, a tap that took the focus to open something is no click besides
            if (view is EditText && !view.IsFocused)
            {
                var shown = Host.TopDialog;
                view.RequestFocus();
                if (Host.TopDialog != shown)
                {
                    return;
                }
            }
            for (View v = view; v != null; v = v.Parent as View)
            {
                if (v.HasOnClickListeners || v is ICheckable)
                {
                    Enabled(v).PerformClick();
                    return;
                }
                if (v.Parent is AbsListView list)
                {
                    Enabled(v);
                    int position = IndexOf(list, v);
                    list.PerformItemClick(v, position, list.GetItemIdAtPosition(position));
                    return;
                }
            }
            Enabled(view).PerformClick();
        }

        // as on Android, a disabled view takes no click
        static View Enabled(View view)
        {
            if (!view.Enabled)
            {
                throw new ArgumentException((SelmeTia.Device.Screen.IdName(view) ?? "\"" + SelmeTia.Device.Screen.TextOf(view) + "\"") + " is disabled");
            }
            return view;
        }

        static int IndexOf(ViewGroup parent, View child)
        {
            for (int i = 0; i < parent.ChildCount; i++)
            {
                if (parent.GetChildAt(i) == child)
                {
                    return i;
                }
            }
            return -1;
        }

        static View Find(string idName)
        {
            View view = SelmeTia.Device.Screen.FindById(idName) ?? SelmeTia.Device.Screen.FindByText(idName);
            if (view == null)
            {
                throw new ArgumentException("no visible view " + idName);
            }
            return view;
        }

        static void TypeText(string idName, string text)
        {
            View view = SelmeTia.Device.Screen.FindById(idName) ?? SelmeTia.Device.Screen.FindByText(idName);
            // type LIST N CHILD text: the field CHILD in a recycler's item N
            List<string> words = Split(text);
            if (view is RecyclerView recycler && words.Count > 2 && int.TryParse(words[0], out int n))
            {
                recycler.ExecutePendingLayout();
                var holder = recycler.FindViewHolderForAdapterPosition(n);
                if (holder == null)
                {
                    throw new ArgumentException(idName + " has no item " + n);
                }
                view = ChildOf(holder.ItemView, words[1]);
                text = RestAfterFirstWord(RestAfterFirstWord(text));
            }
            // a finger on a text input layout types into its field
            if (view is Android.Support.Design.Widget.TextInputLayout layout)
            {
                view = layout.EditText;
            }
            if (!(view is EditText))
            {
                view = SelmeTia.Device.Screen.FindField(idName) ?? view;
            }
            if (!(view is EditText edit))
            {
                throw new ArgumentException("no text field " + idName);
            }
            edit.RequestFocus();
            edit.Text = Unquote(text);
        }

        // item ID N: a list's item N (a recycler's item view, a list's item click, a spinner's selection, a wheel's value, a pager's page);
        // item N alone: the shown dialog's list item; item ID N CHILD: a finger on the view CHILD (id name or text) in item N
        void Item(string idName, int n, string child = null)
        {
            if (n < 0 && Host.TopDialog is IAlertDialog alert && int.TryParse(idName, out int dialogItem))
            {
                alert.ClickItem(dialogItem);
                return;
            }
            if (n < 0)
            {
                throw new ArgumentException("item ID N (or item N for the shown dialog's list)");
            }
            View view = Find(idName);
            switch (view)
            {
                case RecyclerView recycler:
                    recycler.ExecutePendingLayout();
                    var holder = recycler.FindViewHolderForAdapterPosition(n);
                    if (holder == null)
                    {
                        throw new ArgumentException(idName + " has no item " + n);
                    }
                    if (child != null)
                    {
                        Click(ChildOf(holder.ItemView, child));
                        break;
                    }
                    holder.ItemView.PerformClick();
                    break;
                case AbsSpinner spinner:
                    spinner.SetSelection(n);
                    break;
                case AbsListView list:
                    list.PerformItemClick(list.GetChildAt(n), n, list.GetItemIdAtPosition(n));
                    break;
                case NumberPicker wheel:
                    wheel.UserSetValue(wheel.MinValue + n);
                    break;
                case ViewPager pager:
                    pager.CurrentItem = n;
                    break;
                default:
                    throw new ArgumentException(idName + " is no list");
            }
        }

        static View ChildOf(View item, string child)
        {
            List<View> views = SelmeTia.Device.Screen.VisibleViews(item);
            View match = views.Find(v => SelmeTia.Device.Screen.IdName(v) == child) ?? views.Find(v => SelmeTia.Device.Screen.TextOf(v) == child);
            if (match == null)
            {
                throw new ArgumentException("no visible view " + child + " in that item");
            }
            return match;
        }

        static void Swipe(string idName, int n)
        {
            if (!(Find(idName) is RecyclerView recycler) || !recycler.SwipeItem(n))
            {
                throw new ArgumentException(idName + " item " + n + " does not swipe");
            }
        }

        // menu ID: the bottom navigation's item, else the options menu's (home or up: the up button)
        static void Menu(string idName)
        {
            var bottom = SelmeTia.Device.Screen.FindNavigationItem(idName, null, out int navId);
            if (bottom != null)
            {
                bottom.SelectItem(navId);
                return;
            }
            int id = idName == "home" || idName == "up" ? Android.Resource.Id.Home : Res.Id("id", idName);
            if (id == 0)
            {
                IMenuItem item = SelmeTia.Device.Screen.FindMenuItem(Host.TopActivity?.OptionsMenu, null, idName);
                id = item?.ItemId ?? 0;
            }
            if (id == 0 || !Host.SelectMenuItem(id))
            {
                throw new ArgumentException("no menu item " + idName);
            }
        }

        static void TapNotification(int n, string action)
        {
            int index = -1;
            if (action != null && !int.TryParse(action, out index))
            {
                IList<NotificationAction> actions = Host.Notifications[n].Actions;
                for (int i = 0; i < actions.Count; i++)
                {
                    if (string.Equals(actions[i].Title, action, StringComparison.OrdinalIgnoreCase))
                    {
                        index = i;
                    }
                }
                if (index < 0)
                {
                    throw new ArgumentException("notification " + n + " has no action " + action);
                }
            }
            Host.TapNotification(n, index);
        }

        // the SMS retriever hands the app a text, as Play services' broadcast does
        static void Sms(string text)
        {
            // Any text is handed over here, while Play services' SMS retriever passes on only a
            // message that carries the app's hash string.
            var intent = new Intent(SmsRetriever.SmsRetrievedAction);
            // The status here is always Success, while Play services sends a timeout status when
            // no matching message comes within five minutes of the retriever being started.
            intent.PutExtra(SmsRetriever.ExtraStatus, new Statuses(CommonStatusCodes.Success));
            intent.PutExtra(SmsRetriever.ExtraSmsMessage, text);
            Host.Broadcast(intent);
        }

        static void Answer(List<string> words)
        {
            bool ok = Arg(words, 1) == "ok";
            if (!Host.AnswerExternal(ok, ok && words.Count > 2 ? words[2] : null))
            {
                throw new ArgumentException("no outside app waits for an answer");
            }
        }

        static void SetDate(string ymd)
        {
            DateTime date = DateTime.ParseExact(ymd, new[] { "yyyy-M-d", "yyyy-MM-dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
            switch (Host.TopDialog)
            {
                case Android.App.DatePickerDialog framework:
                    framework.SetDateAndConfirm(date.Year, date.Month, date.Day);
                    break;
                case Dramero.SpinnerDatePicker.DatePickerDialog spinner:
                    spinner.DatePicker.UpdateDate(date.Year, date.Month - 1, date.Day);
                    spinner.ClickButton(DialogButtonType.Positive);
                    break;
                default:
                    throw new ArgumentException("no date picker is shown");
            }
        }

        static void SetTime(string hm)
        {
            if (!(Host.TopDialog is TimePickerDialog dialog))
            {
                throw new ArgumentException("no time picker is shown");
            }
            string[] parts = hm.Split(':');
            dialog.SetTimeAndConfirm(Number(parts[0]), Number(Arg(new List<string>(parts), 1)));
        }

        static string ListNotifications()
        {
            var sb = new StringBuilder();
            lock (Host.Notifications)
            {
                for (int i = 0; i < Host.Notifications.Count; i++)
                {
                    sb.AppendLine(i + ": " + Host.Notifications[i]);
                }
                if (Host.Notifications.Count == 0)
                {
                    sb.AppendLine("no notifications");
                }
            }
            return sb.ToString();
        }

        static string ListAlarms()
        {
            var sb = new StringBuilder();
            lock (Host.Alarms)
            {
                for (int i = 0; i < Host.Alarms.Count; i++)
                {
                    sb.AppendLine(i + ": " + Host.Alarms[i]);
                }
                if (Host.Alarms.Count == 0)
                {
                    sb.AppendLine("no alarms");
                }
            }
            return sb.ToString();
        }

        // ---- the command line: words, "quoted words", the rest of a line ----

        static List<string> Split(string line)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            bool quoted = false;
            bool any = false;
            foreach (char c in line)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    any = true;
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (any)
                    {
                        words.Add(word.ToString());
                    }
                    word.Clear();
                    any = false;
                }
                else
                {
                    word.Append(c);
                    any = true;
                }
            }
            if (any)
            {
                words.Add(word.ToString());
            }
            return words;
        }

        static string RestAfterFirstWord(string line)
        {
            line = line.TrimStart();
            if (line.StartsWith("\"", StringComparison.Ordinal))
            {
                int close = line.IndexOf('"', 1);
                return close < 0 ? "" : line.Substring(close + 1).TrimStart();
            }
            int space = line.IndexOfAny(new[] { ' ', '\t' });
            return space < 0 ? "" : line.Substring(space + 1).TrimStart();
        }

        static string Unquote(string text)
        {
            text = text.Trim();
            return text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"' ? text.Substring(1, text.Length - 2) : text;
        }

        static string Arg(List<string> words, int index)
        {
            if (index >= words.Count)
            {
                throw new ArgumentException("missing argument " + index);
            }
            return words[index];
        }

        static int Number(string text)
        {
            if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n))
            {
                throw new ArgumentException("not a number: " + text);
            }
            return n;
        }
    }
}
