// Stands in for the phone's screen: what the top window shows, as text, and the views a finger can reach on it.
using System;
using System.Collections.Generic;
using System.Text;
using Android.App;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using AndroidStandIn;

namespace SelmeTia.Device
{
    /// <summary>Reads the top window: its visible views depth-first (list items and the pager's current page in order), its menus.</summary>
    public static class Screen
    {
        /// <summary>The root view of the top window: the top dialog's if one is shown, else the top activity's.</summary>
        public static View TopWindowRoot()
        {
            Dialog dialog = Host.TopDialog;
            if (dialog != null)
            {
                return dialog.Window.DecorView;
            }
            return Host.TopActivity?.Window?.DecorView;
        }

        /// <summary>The visible views under root in the order the screen prints them.</summary>
        public static List<View> VisibleViews(View root)
        {
            var list = new List<View>();
            Walk(root, 0, (v, depth) => list.Add(v));
            return list;
        }

        /// <summary>The id name of a view (null without one).</summary>
        public static string IdName(View v)
        {
            return v.Id > 0 ? Res.NameOf(v.Id) : null;
        }

        public static string TextOf(View v)
        {
            if (v is TextView t)
            {
                return t.Text;
            }
            if (v is Android.Support.V7.Widget.Toolbar toolbar)
            {
                return toolbar.Title;
            }
            if (v is NumberPicker wheel)
            {
                return wheel.DisplayedText;
            }
            return null;
        }

        /// <summary>The children the screen shows of a view: the pager's current page only, none of a bottom navigation (its menu is printed).</summary>
        static IEnumerable<View> ShownChildren(View v)
        {
            if (v is ViewPager pager)
            {
                View page = pager.CurrentPageView;
                if (page != null)
                {
                    yield return page;
                }
                yield break;
            }
            if (v is BottomNavigationView || !(v is ViewGroup group))
            {
                yield break;
            }
            for (int i = 0; i < group.ChildCount; i++)
            {
                yield return group.GetChildAt(i);
            }
        }

        static void Walk(View v, int depth, Action<View, int> visit)
        {
            if (v == null || v.Visibility != ViewStates.Visible)
            {
                return;
            }
            visit(v, depth);
            foreach (View child in ShownChildren(v))
            {
                Walk(child, depth + 1, visit);
            }
        }

        /// <summary>The whole screen as text: the activity, the top window's views, the dialog, the menus.</summary>
        public static string Print()
        {
            var sb = new StringBuilder();
            Activity top = Host.TopActivity;
            sb.AppendLine("== " + (top == null ? "(no activity)" : top.GetType().Name + (string.IsNullOrEmpty(top.Title) ? "" : " \"" + top.Title + "\"")));
            Dialog dialog = Host.TopDialog;
            if (dialog != null)
            {
                string title = dialog is IAlertDialog alert ? alert.Title : dialog.TitleText;
                sb.AppendLine("== dialog " + dialog.GetType().Name + (string.IsNullOrEmpty(title) ? "" : " \"" + title + "\""));
            }
            View root = TopWindowRoot();
            int lines = root == null ? 0 : PrintTree(sb, root);
            if (dialog is IAlertDialog withParts && lines == 0)
            {
                AppendDialogParts(sb, withParts);
            }
            else if (dialog == null && top?.OptionsMenu != null)
            {
                string items = MenuLine(top.OptionsMenu, false);
                if (items.Length > 0)
                {
                    sb.AppendLine("menu: " + items);
                }
            }
            return sb.ToString();
        }

        /// <summary>Prints the tree under root; returns the number of lines.</summary>
        static int PrintTree(StringBuilder sb, View root)
        {
            int lines = 0;
            // anonymous containers without text are left out; their children keep the depth of the last printed ancestor
            var printedDepth = new Dictionary<View, int>();
            Walk(root, 0, (v, depth) =>
            {
                int level = 0;
                for (IViewParent p = v.Parent; p != null; p = (p as View)?.Parent)
                {
                    if (p is View pv && printedDepth.TryGetValue(pv, out int d))
                    {
                        level = d + 1;
                        break;
                    }
                }
                string line = v.Id == Android.Resource.Id.Content ? null : Describe(v);
                if (line != null)
                {
                    printedDepth[v] = level;
                    sb.Append(' ', 2 * level).AppendLine(line);
                    lines++;
                }
            });
            return lines;
        }

        /// <summary>One line for a view, null for a plain container with nothing to show.</summary>
        static string Describe(View v)
        {
            string id = IdName(v);
            string text = TextOf(v);
            var parts = new List<string>();
            if (id != null)
            {
                parts.Add(id);
            }
            parts.Add(v.GetType().Name);
            if (!string.IsNullOrEmpty(text))
            {
                parts.Add("\"" + text + "\"");
            }
            if (v is EditText edit && !string.IsNullOrEmpty(HintOf(edit)))
            {
                parts.Add("hint \"" + HintOf(edit) + "\"");
            }
            // the error line under a field (a TextView's own or its TextInputLayout's), as the user reads it
            string error = v is TextInputLayout layout ? layout.Error : (v as TextView)?.Error;
            if (!string.IsNullOrEmpty(error))
            {
                parts.Add("error \"" + error + "\"");
            }
            // the page a web view shows
            if (v is Android.Webkit.WebView web && !string.IsNullOrEmpty(web.Url))
            {
                parts.Add("url " + web.Url);
            }
            bool state = false;
            if (v is ICheckable checkable)
            {
                parts.Add(checkable.Checked ? "[x]" : "[ ]");
                state = true;
            }
            // a medicine's intake state as its button draws it (open, taken, skipped)
            if (v is SelmeTia.Droid.Views.MedicineIntakeStateButton intake)
            {
                parts.Add("state " + intake.State);
                state = true;
            }
            if (!v.Enabled)
            {
                parts.Add("(disabled)");
                state = true;
            }
            bool list = true;
            switch (v)
            {
                case RecyclerView recycler:
                    parts.Add("(" + (recycler.GetAdapter()?.ItemCount ?? 0) + " items)");
                    break;
                case AbsSpinner spinner:
                    parts.Add("selected " + spinner.SelectedItemPosition + " of: " + string.Join(" | ", spinner.ItemTexts));
                    break;
                case AdapterView adapterView:
                    parts.Add("(" + adapterView.Count + " items)");
                    break;
                case NumberPicker wheel when wheel.GetDisplayedValues() != null:
                    parts.Add("of: " + string.Join(" | ", wheel.GetDisplayedValues()));
                    break;
                case ViewPager pager:
                    parts.Add("page " + pager.CurrentItem + " of " + (pager.Adapter?.Count ?? 0));
                    break;
                case BottomNavigationView bottom:
                    parts.Add("menu: " + MenuLine(bottom.Menu, true));
                    break;
                default:
                    list = false;
                    break;
            }
            if (id == null && string.IsNullOrEmpty(text) && !state && !list && !(v is EditText))
            {
                if (!(v.Parent is RecyclerView || v.Parent is AdapterView))
                {
                    return null;
                }
            }
            if (v.Parent is RecyclerView || v.Parent is AbsListView)
            {
                int index = IndexInParent(v);
                parts.Insert(0, "[" + index + "]");
            }
            return string.Join(" ", parts);
        }

        static int IndexInParent(View v)
        {
            var parent = (ViewGroup)v.Parent;
            for (int i = 0; i < parent.ChildCount; i++)
            {
                if (parent.GetChildAt(i) == v)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>The visible items of a menu: id name and title, the checked one marked with * when asked.</summary>
        public static string MenuLine(IMenu menu, bool markChecked)
        {
            var items = new List<string>();
            for (int i = 0; i < menu.Size(); i++)
            {
                IMenuItem item = menu.GetItem(i);
                if (!item.IsVisible)
                {
                    continue;
                }
                string name = item.ItemId > 0 ? Res.NameOf(item.ItemId) : null;
                string title = item.TitleFormatted?.ToString();
                string entry = (name ?? "#" + item.ItemId) + (string.IsNullOrEmpty(title) ? "" : " \"" + title + "\"");
                if (markChecked && item.IsChecked)
                {
                    entry += " *";
                }
                if (!item.IsEnabled)
                {
                    entry += " (disabled)";
                }
                items.Add(entry);
            }
            return string.Join(", ", items);
        }

        static void AppendDialogParts(StringBuilder sb, IAlertDialog alert)
        {
            // the alert's own parts, when its window shows no views for them
            if (!string.IsNullOrEmpty(alert.Message))
            {
                sb.AppendLine("dialog message: " + alert.Message);
            }
            if (!string.IsNullOrEmpty(alert.Title))
            {
                sb.AppendLine("dialog title: " + alert.Title);
            }
            if (alert.Items != null && alert.Items.Count > 0)
            {
                sb.AppendLine("dialog items: " + string.Join(" | ", alert.Items));
            }
            var buttons = new List<string>();
            foreach (var button in alert.Parts.Buttons)
            {
                if (!string.IsNullOrEmpty(button.Value))
                {
                    buttons.Add("\"" + button.Value + "\"");
                }
            }
            if (buttons.Count > 0)
            {
                sb.AppendLine("dialog buttons: " + string.Join(" ", buttons));
            }
        }

        /// <summary>The first visible view of the top window whose id name is name (case ignored when no exact match).</summary>
        public static View FindById(string name)
        {
            View root = TopWindowRoot();
            if (root == null)
            {
                return null;
            }
            List<View> views = VisibleViews(root);
            View match = views.Find(v => IdName(v) == name);
            return match ?? views.Find(v => string.Equals(IdName(v), name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The first visible view of the top window showing this text (or hint).</summary>
        public static View FindByText(string text)
        {
            View root = TopWindowRoot();
            if (root == null)
            {
                return null;
            }
            List<View> views = VisibleViews(root);
            // of a title and a button with the same text, the finger goes to the one that answers a tap
            View match = views.Find(v => TextOf(v) == text && v.HasOnClickListeners) ?? views.Find(v => TextOf(v) == text);
            if (match == null)
            {
                match = views.Find(v => string.Equals(TextOf(v)?.Trim(), text.Trim(), StringComparison.OrdinalIgnoreCase));
            }
            match = match ?? views.Find(v => v is EditText e && HintOf(e) == text);
            // a preference shows its title over its summary: the title alone names it
            return match ?? views.Find(v => TextOf(v) is string shown && shown.StartsWith(text + "\n", StringComparison.Ordinal));
        }

        /// <summary>The visible text field that shows this hint (or text), for a dialog's field without an id beside a title of the same words.</summary>
        public static EditText FindField(string text)
        {
            View root = TopWindowRoot();
            if (root == null)
            {
                return null;
            }
            List<View> views = VisibleViews(root);
            return (EditText)(views.Find(v => v is EditText e && HintOf(e) == text) ?? views.Find(v => v is EditText && TextOf(v) == text));
        }

        /// <summary>The hint a field shows: its own, or the one its TextInputLayout took over from it.</summary>
        static string HintOf(EditText edit)
        {
            if (!string.IsNullOrEmpty(edit.Hint))
            {
                return edit.Hint;
            }
            return (edit.Parent as TextInputLayout)?.Hint;
        }

        /// <summary>The bottom navigation of the top window that has a menu item with this id or title, and its item id.</summary>
        public static BottomNavigationView FindNavigationItem(string idName, string title, out int itemId)
        {
            itemId = 0;
            View root = TopWindowRoot();
            if (root == null)
            {
                return null;
            }
            foreach (View v in VisibleViews(root))
            {
                if (v is BottomNavigationView bottom)
                {
                    IMenuItem item = FindMenuItem(bottom.Menu, idName, title);
                    if (item != null)
                    {
                        itemId = item.ItemId;
                        return bottom;
                    }
                }
            }
            return null;
        }

        /// <summary>A visible menu item by id name or by title.</summary>
        public static IMenuItem FindMenuItem(IMenu menu, string idName, string title)
        {
            if (menu == null)
            {
                return null;
            }
            for (int i = 0; i < menu.Size(); i++)
            {
                IMenuItem item = menu.GetItem(i);
                if (!item.IsVisible)
                {
                    continue;
                }
                if (idName != null && item.ItemId > 0 && string.Equals(Res.NameOf(item.ItemId), idName, StringComparison.OrdinalIgnoreCase))
                {
                    return item;
                }
                if (title != null && string.Equals(item.TitleFormatted?.ToString(), title, StringComparison.OrdinalIgnoreCase))
                {
                    return item;
                }
            }
            return null;
        }
    }
}
