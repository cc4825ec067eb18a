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

        record Item(string Line, string Label = null, System.Action Click = null, EditText Edit = null);

        internal static void AddToast(string text)
        {
            lock (toasts)
                toasts.Add("(toast) " + text);
        }

        public static string Render()
        {
            lock (toasts)
                return string.Join("\n", Lines().Concat(toasts));
        }

        public static void PrintIfChanged()
        {
            lock (toasts) // the main thread and a dialog's own looper thread may print at once
            {
                string body = string.Join("\n", Lines());
                var lines = new List<string>();
                if (body != lastBody)
                    lines.Add(lastBody = body);
                lines.AddRange(toasts);
                toasts.Clear();
                if (lines.Count > 0)
                    HostEnvironment.Output(string.Join("\n", lines));
            }
        }

        public static bool Click(string text)
        {
            string t = text.Trim();
            if (t.Length > 1 && t[0] == '[' && t[^1] == ']')
                t = t[1..^1].Trim();
            var (content, dialogs) = Screenful();
            var items = dialogs.Concat(content).Where(i => i.Click != null).ToList();
            var hit = items.FirstOrDefault(i => i.Label == t) ?? items.FirstOrDefault(i => string.Equals(i.Label, t, StringComparison.OrdinalIgnoreCase));
            hit?.Click();
            return hit != null;
        }

        public static bool Type(string text)
        {
            var edits = Screenful().content.Select(i => i.Edit).Where(e => e != null).ToList();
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
            var a = HostEnvironment.TopActivity;
            if (a == null)
                return;
            foreach (char c in text)
            {
                long now = OS.SystemClock.UptimeMillis();
                a.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, c, now));
                a.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, c, now));
            }
            Press(a, Keycode.Enter);
        }

        public static void Key(string name)
        {
            bool canceled = name.EndsWith(" canceled");
            string n = name.Replace(" canceled", "").Trim().Replace("_", "");
            if (n.StartsWith("KEYCODE", StringComparison.OrdinalIgnoreCase))
                n = n.Substring(7);
            var a = HostEnvironment.TopActivity;
            if (n.Length == 1 && char.IsDigit(n[0]))
                Press(a, Keycode.Num0 + (n[0] - '0'), canceled);
            else if (Enum.TryParse(n, true, out Keycode code))
                Press(a, code, canceled);
            else
                HostEnvironment.Output("no such key: " + name);
        }

        public static void Back()
        {
            var a = HostEnvironment.TopActivity;
            Dialog d;
            lock (Dialog.Lock)
                d = a?.Dialogs.LastOrDefault();
            if (d == null)
                a?.OnBackPressed();
            else if (d.Cancelable)
                d.Cancel();
        }

        // a key held 150 ms
        static void Press(Activity a, Keycode code, bool canceled = false)
        {
            long now = OS.SystemClock.UptimeMillis();
            a?.DispatchKeyEvent(new KeyEvent(now, now, KeyEventActions.Down, code, 0) { IsCanceled = canceled });
            a?.DispatchKeyEvent(new KeyEvent(now, now + 150, KeyEventActions.Up, code, 0) { IsCanceled = canceled });
        }

        static List<string> Lines()
        {
            var (content, dialogs) = Screenful();
            return content.Concat(dialogs).Select(i => i.Line).Where(l => l != null).ToList();
        }

        static (List<Item> content, List<Item> dialogs) Screenful()
        {
            var a = HostEnvironment.TopActivity;
            var content = new List<Item> { new Item("== " + (a?.GetType().Name ?? "(no activity)") + " ==") };
            var dialogs = new List<Item>();
            if (a == null)
                return (content, dialogs);
            AddView(a, a.ContentView, content);
            List<Dialog> shown;
            lock (Dialog.Lock)
                shown = Enumerable.Reverse(a.Dialogs).ToList();
            foreach (var d in shown)
            {
                dialogs.Add(new Item(string.IsNullOrEmpty(d.Title) ? "-- dialog --" : "-- dialog: " + d.Title + " --"));
                AddLines(d.Message, dialogs);
                var buttons = Enumerable.Range(0, 3).Where(i => d.ButtonText[i] != null).ToList();
                dialogs.AddRange(buttons.Select(i => new Item(null, d.ButtonText[i], () => d.PerformClick(i))));
                if (buttons.Count > 0)
                    dialogs.Add(new Item(string.Join(" ", buttons.Select(i => "[" + d.ButtonText[i] + "]"))));
            }
            return (content, dialogs);
        }

        static void AddLines(string text, List<Item> items)
        {
            if (!string.IsNullOrEmpty(text))
                items.AddRange(text.Split('\n').Select(l => new Item(l)));
        }

        static void AddView(Activity a, View v, List<Item> items)
        {
            if (v == null || v.Visibility != ViewStates.Visible)
                return;
            switch (v)
            {
                case EditText e:
                    string shown = e.Text.Length > 0
                        ? ((e.InputType & Text.InputTypes.TextVariationPassword) != 0 ? new string('*', e.Text.Length) : e.Text)
                        : string.IsNullOrEmpty(e.Hint) ? "" : "(" + e.Hint + ")";
                    items.Add(new Item("[_" + shown + "_]", Edit: e));
                    return;
                case Button b:
                    if (b.Text.Length > 0)
                        items.Add(new Item("[" + b.Text + "]", b.Text, () => b.PerformClick()));
                    return;
                case ImageButton ib when !string.IsNullOrEmpty(ib.ContentDescription):
                    items.Add(new Item("[" + ib.ContentDescription + "]", ib.ContentDescription, () => ib.PerformClick()));
                    return;
                case TextView t:
                    AddLines(t.Text, items);
                    if (t.Text.Length > 0 && t.HasOnClickListeners)
                        items.Add(new Item(null, t.Text, () => t.PerformClick()));
                    return;
                case Google.Android.Material.Navigation.NavigationView:
                    items.Add(new Item("(side menu)"));
                    break;
                case Toolbar tb:
                    AddLines(tb.Title, items);
                    var menu = ((Menu)tb.Menu).Items.Where(m => m.IsVisible && !string.IsNullOrEmpty(m.Title)).ToList();
                    if (menu.Count > 0)
                        items.Add(new Item(string.Join(" ", menu.Select(m => "[" + m.Title + "]"))));
                    items.AddRange(menu.Select(m => new Item(null, m.Title, () => a.OnOptionsItemSelected(m))));
                    break;
            }
            if (v is ViewGroup g)
                for (int i = 0; i < g.ChildCount; i++)
                    if (!(g.GetChildAt(i).LayoutParameters is DrawerLayout.LayoutParams lp && (lp.Gravity & 7) != 0))
                        AddView(a, g.GetChildAt(i), items);
        }
    }
}
