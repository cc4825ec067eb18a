// Stand-in for Android's resource loading (aapt tables, layout inflation, string values) of Mono.Android: reads the app's Resources/ folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.Views;
using Android.Widget;

namespace Android.Views
{
    public class InflateException : Exception
    {
        public InflateException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }
}

namespace Android.Content.Res
{
    internal static class LayoutLoader
    {
        static readonly object sync = new object();
        static Dictionary<int, (string kind, string name)> byId;
        static Dictionary<string, int> byName;
        static Dictionary<string, string> strings;
        static readonly Dictionary<string, Type> viewTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        static int nextGeneratedId = 0x7f3f0000;

        // the app's generated Resource classes: nested class name (Layout, Id, String, ...) -> const int fields
        static void LoadTable()
        {
            if (byId != null)
                return;
            var ids = new Dictionary<int, (string, string)>();
            var names = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            var asm = Android.Host.HostEnvironment.AppAssembly;
            foreach (var typeName in new[] { "Alnotor.Warehouse.Resource", "Alnotor.CompactForms.Resource" })
            {
                var res = asm?.GetType(typeName);
                if (res == null)
                    continue;
                foreach (var nested in res.GetNestedTypes())
                    foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.Static))
                    {
                        if (f.FieldType != typeof(int))
                            continue;
                        int v = (int)f.GetValue(null);
                        string key = nested.Name + "/" + f.Name;
                        if (!names.ContainsKey(key))
                            names[key] = v;
                        if (!ids.ContainsKey(v))
                            ids[v] = (nested.Name, f.Name);
                    }
            }
            byName = names;
            byId = ids;
        }

        static string KindClass(string kind)
        {
            switch (kind.ToLowerInvariant())
            {
                case "anim": return "Animation";
                case "dimen": return "Dimension";
                case "attr": return "Attribute";
                default: return kind;
            }
        }

        public static string NameOf(int id, out string kind)
        {
            lock (sync)
            {
                LoadTable();
                kind = null;
                if (!byId.TryGetValue(id, out var e))
                    return null;
                kind = e.kind;
                return e.name;
            }
        }

        public static int IdOf(string kind, string name)
        {
            lock (sync)
            {
                LoadTable();
                return byName.TryGetValue(KindClass(kind) + "/" + name, out int v) ? v : 0;
            }
        }

        // ids named only in layouts (@+id/x with no field in Resource.Id) get a generated number
        static int IdFor(string name)
        {
            int v = IdOf("Id", name);
            if (v != 0)
                return v;
            lock (sync)
            {
                byName["Id/" + name] = v = nextGeneratedId++;
                return v;
            }
        }

        static string ResourcesDir => Path.Combine(Android.Host.HostEnvironment.BaseDir, "Resources");

        static string FindFile(string folder, string name)
        {
            var dir = Path.Combine(ResourcesDir, folder);
            if (!Directory.Exists(dir))
                return null;
            return Directory.GetFiles(dir).FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
        }

        public static string GetString(int id)
        {
            string name = NameOf(id, out string kind);
            if (name == null || kind != "String")
                throw new Resources.NotFoundException("String resource ID #0x" + id.ToString("x"));
            return GetStringByName(name) ?? throw new Resources.NotFoundException("String resource ID #0x" + id.ToString("x"));
        }

        static string GetStringByName(string name)
        {
            lock (sync)
            {
                if (strings == null)
                {
                    strings = new Dictionary<string, string>();
                    var file = FindFile("values", "strings");
                    if (file != null)
                        foreach (var e in XDocument.Load(file).Root.Elements("string"))
                            strings[(string)e.Attribute("name")] = Unescape(e.Value);
                }
                return strings.TryGetValue(name, out var s) ? s : null;
            }
        }

        static string Unescape(string s)
        {
            s = s.Trim();
            if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"')
                s = s.Substring(1, s.Length - 2);
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char c = s[++i];
                    sb.Append(c == 'n' ? '\n' : c == 't' ? '\t' : c);
                }
                else
                    sb.Append(s[i]);
            }
            return sb.ToString();
        }

        // java.util.Formatter for the conversions string resources use: %s %d %f %x %c %b %% %n, with n$ positions, flags and width
        public static string JavaFormat(string format, object[] args)
        {
            if (format == null || args == null)
                return format;
            int next = 0;
            return Regex.Replace(format, @"%(?:(\d+)\$)?([-#+ 0,(]*)(\d+)?(?:\.(\d+))?([a-zA-Z%])", m =>
            {
                char conv = m.Groups[5].Value[0];
                if (conv == '%')
                    return "%";
                if (conv == 'n')
                    return "\n";
                int index = m.Groups[1].Success ? int.Parse(m.Groups[1].Value) - 1 : next++;
                object arg = index >= 0 && index < args.Length ? args[index] : null;
                string text = arg?.ToString() ?? "null";
                string flags = m.Groups[2].Value;
                switch (char.ToLowerInvariant(conv))
                {
                    case 'd':
                        if (long.TryParse(text, out long l))
                            text = flags.Contains(",") ? l.ToString("N0", CultureInfo.InvariantCulture) : l.ToString(CultureInfo.InvariantCulture);
                        break;
                    case 'f':
                        if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
                            text = d.ToString("F" + (m.Groups[4].Success ? m.Groups[4].Value : "6"), CultureInfo.InvariantCulture);
                        break;
                    case 'x':
                        if (long.TryParse(text, out long x))
                            text = x.ToString("x");
                        break;
                    case 'b':
                        text = arg == null ? "false" : arg is Java.Lang.Boolean || arg is bool ? text.ToLowerInvariant() : "true";
                        break;
                    case 's':
                        if (m.Groups[4].Success && text.Length > int.Parse(m.Groups[4].Value))
                            text = text.Substring(0, int.Parse(m.Groups[4].Value));
                        break;
                }
                if (char.IsUpper(conv))
                    text = text.ToUpperInvariant();
                if (m.Groups[3].Success)
                {
                    int width = int.Parse(m.Groups[3].Value);
                    text = flags.Contains("-") ? text.PadRight(width) : text.PadLeft(width, flags.Contains("0") ? '0' : ' ');
                }
                return text;
            });
        }

        public static View Inflate(Context context, int resource, ViewGroup root, bool attachToRoot)
        {
            string name = NameOf(resource, out string kind);
            string file = name != null && kind == "Layout" ? FindFile("layout", name) : null;
            if (file == null)
                throw new Resources.NotFoundException("Resource ID #0x" + resource.ToString("x") + (name != null ? " (layout/" + name + ")" : ""));
            XElement xml;
            try
            {
                xml = XDocument.Load(file).Root;
            }
            catch (Exception e)
            {
                throw new InflateException("Binary XML file layout/" + name + ": " + e.Message, e);
            }
            if (xml.Name.LocalName == "merge")
            {
                if (root == null || !attachToRoot)
                    throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                AddChildren(context, root, xml);
                return root;
            }
            var view = CreateTree(context, xml, root);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        static View CreateTree(Context context, XElement e, ViewGroup parent)
        {
            View view;
            try
            {
                view = (View)Activator.CreateInstance(ViewType(e.Name.LocalName), context);
            }
            catch (TargetInvocationException ex)
            {
                throw new InflateException("Error inflating class " + e.Name.LocalName, ex.InnerException);
            }
            view.LayoutParameters = MakeLayoutParams(parent, e);
            Apply(view, e);
            if (view is ViewGroup g)
                AddChildren(context, g, e);
            return view;
        }

        static void AddChildren(Context context, ViewGroup parent, XElement e)
        {
            foreach (var c in e.Elements())
            {
                switch (c.Name.LocalName)
                {
                    case "include":
                        string layout = Attr(c, "layout");
                        var included = Inflate(context, IdOf("Layout", layout?.Substring(layout.IndexOf('/') + 1) ?? ""), parent, false);
                        string id = Attr(c, "id");
                        if (id != null)
                            included.Id = IdFor(id.Substring(id.IndexOf('/') + 1));
                        parent.AddView(included);
                        break;
                    case "requestFocus":
                        parent.RequestFocus();
                        break;
                    default:
                        parent.AddView(CreateTree(context, c, parent));
                        break;
                }
            }
        }

        static Type ViewType(string name)
        {
            lock (viewTypes)
            {
                if (viewTypes.TryGetValue(name, out var t))
                    return t;
                var own = typeof(View).Assembly;
                if (!name.Contains("."))
                    t = own.GetType("Android.Widget." + name) ?? own.GetType("Android.Views." + name) ?? own.GetType("Android.Webkit." + name);
                else
                {
                    string full = name.StartsWith("com.", StringComparison.Ordinal) ? name.Substring(4) : name;
                    var asms = new[] { own, Android.Host.HostEnvironment.AppAssembly };
                    t = asms.Where(a => a != null).SelectMany(a => a.GetTypes())
                        .FirstOrDefault(x => typeof(View).IsAssignableFrom(x) && string.Equals(x.FullName, full, StringComparison.OrdinalIgnoreCase));
                }
                if (t == null || !typeof(View).IsAssignableFrom(t))
                    throw new InflateException("Error inflating class " + name + ": class not found");
                viewTypes[name] = t;
                return t;
            }
        }

        static string Attr(XElement e, string name) => e.Attributes().FirstOrDefault(a => a.Name.LocalName == name && !a.IsNamespaceDeclaration && a.Name.NamespaceName != "http://schemas.android.com/tools")?.Value;

        static int Dimension(string v)
        {
            if (v == null)
                return ViewGroup.LayoutParams.WrapContent;
            if (v == "match_parent" || v == "fill_parent")
                return ViewGroup.LayoutParams.MatchParent;
            if (v == "wrap_content")
                return ViewGroup.LayoutParams.WrapContent;
            var m = Regex.Match(v, @"^(-?[\d.]+)(dp|dip|sp|px|pt)?$");
            if (!m.Success)
                return ViewGroup.LayoutParams.WrapContent;
            float f = float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            return (int)(m.Groups[2].Value == "px" ? f : f * Resources.System.DisplayMetrics.Density);
        }

        static GravityFlags Gravity(string v)
        {
            GravityFlags g = GravityFlags.NoGravity;
            foreach (var part in (v ?? "").Split('|'))
                if (Enum.TryParse(part.Replace("_", ""), true, out GravityFlags one))
                    g |= one;
            return g;
        }

        static ViewGroup.LayoutParams MakeLayoutParams(ViewGroup parent, XElement e)
        {
            int w = Dimension(Attr(e, "layout_width")), h = Dimension(Attr(e, "layout_height"));
            string weight = Attr(e, "layout_weight");
            switch (parent)
            {
                case AndroidX.DrawerLayout.Widget.DrawerLayout _:
                    return new AndroidX.DrawerLayout.Widget.DrawerLayout.LayoutParams(w, h, (int)Gravity(Attr(e, "layout_gravity")));
                case LinearLayout _:
                    return new LinearLayout.LayoutParams(w, h, weight != null ? float.Parse(weight, CultureInfo.InvariantCulture) : 0f);
                case RelativeLayout _:
                    return new RelativeLayout.LayoutParams(w, h);
                default:
                    return new ViewGroup.MarginLayoutParams(w, h);
            }
        }

        static string Text(string v)
        {
            if (v == null)
                return null;
            if (v.StartsWith("@string/", StringComparison.Ordinal))
                return GetStringByName(v.Substring(8)) ?? v;
            return Unescape(v);
        }

        static void Apply(View view, XElement e)
        {
            string v;
            if ((v = Attr(e, "id")) != null && v.Contains("/") && !v.StartsWith("@android:", StringComparison.Ordinal))
                view.Id = IdFor(v.Substring(v.IndexOf('/') + 1));
            if ((v = Attr(e, "visibility")) != null)
                view.Visibility = v == "gone" ? ViewStates.Gone : v == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            if ((v = Attr(e, "contentDescription")) != null)
                view.ContentDescription = Text(v);
            if ((v = Attr(e, "enabled")) != null)
                view.Enabled = v != "false";
            if ((v = Attr(e, "clickable")) != null)
                view.Clickable = v == "true";
            if ((v = Attr(e, "focusable")) != null)
                view.Focusable = v == "true";
            if (view is TextView tv)
            {
                if ((v = Attr(e, "text")) != null)
                    tv.Text = Text(v);
                if ((v = Attr(e, "hint")) != null)
                    tv.Hint = Text(v);
                if ((v = Attr(e, "gravity")) != null)
                    tv.Gravity = Gravity(v);
            }
            if (view is LinearLayout ll && (v = Attr(e, "orientation")) != null)
                ll.Orientation = v == "vertical" ? Android.Widget.Orientation.Vertical : Android.Widget.Orientation.Horizontal;
            if (view is AndroidX.AppCompat.Widget.Toolbar tb)
            {
                if ((v = Attr(e, "title")) != null)
                    tb.Title = Text(v);
                if ((v = Attr(e, "subtitle")) != null)
                    tb.Subtitle = Text(v);
            }
            if (view is Google.Android.Material.Navigation.NavigationView nv && (v = Attr(e, "headerLayout")) != null)
                nv.InflateHeaderView(IdOf("Layout", v.Substring(v.IndexOf('/') + 1)));
        }
    }
}
