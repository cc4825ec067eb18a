// Stand-in for the device's display and touch screen: renders the top activity as text lines and clicks, types, scans and presses keys on it.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.DrawerLayout.Widget;

namespace Android.Host
{
    public static class Screen
    {
        static readonly List<string> toasts = new List<string>();
        static string lastBody;

        internal static void AddToast(string text)
        {
            lock (toasts)
                toasts.Add(text ?? "");
        }

        // one item on the screen: its text line and, when it can be clicked, what a click does
        class Item
        {
            public string Line;
            public string Label;
            public System.Action Click;
            public EditText Edit;
        }

        public static string Render()
        {
            var lines = Lines();
            lock (toasts)
                lines.AddRange(toasts.Select(t => "(toast) " + t));
            return string.Join("\n", lines);
        }

        public static void PrintIfChanged()
        {
            string body = string.Join("\n", Lines());
            string[] pending;
            lock (toasts)
            {
                pending = toasts.ToArray();
                toasts.Clear();
            }
            var lines = new List<string>();
            if (body != lastBody)
                lines.Add(body);
            lastBody = body;
            lines.AddRange(pending.Select(t => "(toast) " + t));
            if (lines.Count > 0)
                HostEnvironment.Output(string.Join("\n", lines));
        }

        public static bool Click(string text)
        {
            string t = (text ?? "").Trim();
            if (t.Length > 1 && t[0] == '[' && t[t.Length - 1] == ']')
                t = t.Substring(1, t.Length - 2).Trim();
            var (content, dialogs) = Screenful();
            var items = dialogs.Concat(content).Where(i => i.Click != null).ToList();
            var hit = items.FirstOrDefault(i => i.Label == t)
                      ?? items.FirstOrDefault(i => string.Equals(i.Label, t, StringComparison.OrdinalIgnoreCase));
            if (hit == null)
                return false;
            hit.Click();
            return true;
        }

        public static bool Type(string text)
        {
            var (content, dialogs) = Screenful();
            var edits = (dialogs.Any(i => i.Edit != null) ? dialogs : content).Select(i => i.Edit).Where(e => e != null).ToList();
            var edit = edits.FirstOrDefault(e => e.IsFocused) ?? edits.FirstOrDefault();
            if (edit == null)
                return false;
            edit.RequestFocus();
            edit.Text = text;
            edit.OnEditorAction(ImeAction.Done);
            return true;
        }

        public static void Scan(string text)
        {
            var activity = HostEnvironment.TopActivity;
            if (activity == null)
                return;
            foreach (char c in text ?? "")
            {
                var code = KeyEvent.ForChar(c, out var meta);
                long now = Android.OS.SystemClock.UptimeMillis();
                activity.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, code, c, meta, now));
                activity.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, code, c, meta, now));
            }
            Press(activity, Keycode.Enter);
        }

        public static void Key(string keycodeName)
        {
            string n = (keycodeName ?? "").Trim();
            if (n.StartsWith("KEYCODE_", StringComparison.OrdinalIgnoreCase))
                n = n.Substring(8);
            n = n.Replace("_", "");
            Keycode code;
            if (n.Length == 1 && char.IsDigit(n[0]))
                code = Keycode.Num0 + (n[0] - '0');
            else if (int.TryParse(n, out int number) && number > 9)
                code = (Keycode)number;
            else if (!Enum.TryParse(n, true, out code) || int.TryParse(n, out _))
            {
                HostEnvironment.Output("no such key: " + keycodeName);
                return;
            }
            var activity = HostEnvironment.TopActivity;
            if (activity != null)
                Press(activity, code);
        }

        public static void Back()
        {
            var activity = HostEnvironment.TopActivity;
            if (activity == null)
                return;
            var dialog = activity.Dialogs.LastOrDefault();
            if (dialog != null)
                dialog.OnBackPressed();
            else
                activity.OnBackPressed();
        }

        static void Press(Activity activity, Keycode code)
        {
            long now = Android.OS.SystemClock.UptimeMillis();
            activity.DispatchKeyEvent(new KeyEvent(now, now, KeyEventActions.Down, code, 0));
            activity.DispatchKeyEvent(new KeyEvent(now, now, KeyEventActions.Up, code, 0));
        }

        // the top activity's content and its dialogs (the topmost first)
        static (List<Item> content, List<Item> dialogs) Screenful()
        {
            var activity = HostEnvironment.TopActivity;
            var content = new List<Item> { new Item { Line = "== " + (activity == null ? "(no activity)" : activity.GetType().Name) + " ==" } };
            var dialogs = new List<Item>();
            if (activity == null)
                return (content, dialogs);
            AddView(activity, activity.ContentView, content);
            foreach (var d in activity.Dialogs.Reverse())
                AddDialog(d, dialogs);
            return (content, dialogs);
        }

        static List<string> Lines()
        {
            var (content, dialogs) = Screenful();
            return content.Concat(dialogs).Select(i => i.Line).Where(l => l != null).ToList();
        }

        static void AddDialog(Dialog d, List<Item> items)
        {
            var a = d.Alert;
            string title = a?.Title ?? d.Title;
            items.Add(new Item { Line = string.IsNullOrEmpty(title) ? "-- dialog --" : "-- dialog: " + title + " --" });
            if (!string.IsNullOrEmpty(a?.Message))
                items.AddRange(a.Message.Split('\n').Select(l => new Item { Line = l }));
            var view = a?.View ?? d.Content;
            if (view != null)
                AddView(d.OwnerActivity, view, items);
            if (a == null)
                return;
            var buttons = new List<string>();
            for (int i = 0; i < 3; i++)
            {
                if (a.ButtonText[i] == null)
                    continue;
                int which = -i - 1;
                buttons.Add("[" + a.ButtonText[i] + "]");
                items.Add(new Item { Label = a.ButtonText[i], Click = () => d.PerformClick(which) });
            }
            if (buttons.Count > 0)
                items.Add(new Item { Line = string.Join(" ", buttons) });
        }

        static void AddLines(string text, List<Item> items)
        {
            if (!string.IsNullOrEmpty(text))
                items.AddRange(text.Split('\n').Select(l => new Item { Line = l }));
        }

        static void AddView(Activity activity, View v, List<Item> items)
        {
            if (v == null || v.Visibility != ViewStates.Visible)
                return;
            switch (v)
            {
                case EditText e:
                    string shown = e.Text.Length > 0
                        ? ((e.InputType & Android.Text.InputTypes.TextVariationPassword) != 0 ? new string('*', e.Text.Length) : e.Text)
                        : string.IsNullOrEmpty(e.Hint) ? "" : "(" + e.Hint + ")";
                    items.Add(new Item { Line = "[_" + shown + "_]", Edit = e.Enabled ? e : null });
                    return;
                case Button b:
                    if (b.Text.Length > 0)
                        items.Add(new Item { Line = "[" + b.Text + "]", Label = b.Text, Click = Clicker(b) });
                    return;
                case TextView t:
                    AddLines(t.Text, items);
                    if (t.Text.Length > 0 && t.HasOnClickListeners)
                        items.Add(new Item { Label = t.Text, Click = Clicker(t) });
                    return;
                case Toolbar tb:
                    AddLines(tb.Title, items);
                    AddLines(tb.Subtitle, items);
                    var menu = ((Android.Views.Menu)tb.Menu).Items.Where(m => m.IsVisible && !string.IsNullOrEmpty(m.Title)).ToList();
                    if (menu.Count > 0)
                        items.Add(new Item { Line = string.Join(" ", menu.Select(m => "[" + m.Title + "]")) });
                    foreach (var m in menu)
                        items.Add(new Item { Label = m.Title, Click = () => activity?.OnOptionsItemSelected(m) });
                    break;
            }
            if (v is ViewGroup g)
                for (int i = 0; i < g.ChildCount; i++)
                {
                    var child = g.GetChildAt(i);
                    if (g is DrawerLayout dl && DrawerLayout.IsDrawerView(child) && !dl.IsDrawerOpen(child))
                        continue;
                    AddView(activity, child, items);
                }
        }

        static System.Action Clicker(View v)
        {
            return () =>
            {
                if (v.Enabled)
                    v.PerformClick();
            };
        }
    }
}
