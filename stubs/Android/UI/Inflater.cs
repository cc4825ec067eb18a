// Stand-in for Android's resource loading (aapt tables, layout inflation, string values) of Mono.Android: reads the app's Resources/ folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.Views;
using Android.Widget;

namespace Android.Content.Res
{
    internal static class LayoutLoader
    {
        static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        static string Dir => Path.Combine(Host.HostEnvironment.BaseDir, "Resources");

        static readonly Lazy<Dictionary<string, int>> ids = new Lazy<Dictionary<string, int>>(() =>
        {
            var names = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (var res in new[] { "Alnotor.Warehouse.Resource", "Alnotor.CompactForms.Resource" }.Select(n => Host.HostEnvironment.AppAssembly?.GetType(n)).Where(t => t != null))
                foreach (var kind in res.GetNestedTypes())
                    foreach (var f in kind.GetFields().Where(f => f.FieldType == typeof(int)))
                        names.TryAdd(kind.Name + "/" + f.Name, (int)f.GetValue(null));
            return names;
        });

        static readonly Lazy<Dictionary<string, string>> strings = new Lazy<Dictionary<string, string>>(() =>
            XDocument.Load(Path.Combine(Dir, "values", "strings.xml")).Root.Elements("string")
                .ToDictionary(e => (string)e.Attribute("name"), e => Regex.Replace(e.Value.Trim().Trim('"'), @"\\(.)", m => m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value)));

        static string NameOf(string kind, int id) => ids.Value.FirstOrDefault(kv => kv.Value == id && kv.Key.StartsWith(kind + "/")).Key?.Substring(kind.Length + 1);

        public static string GetString(int id, object[] args)
        {
            string s = strings.Value.GetValueOrDefault(NameOf("String", id) ?? "") ?? throw new Resources.NotFoundException("String resource ID #0x" + id.ToString("x"));
            int next = 0;
            return args.Length == 0 ? s : Regex.Replace(s, @"%(?:(\d+)\$)?[-#+ 0,(]*\d*(?:\.\d+)?([a-zA-Z%])", m => m.Groups[2].Value == "%" ? "%" : m.Groups[2].Value == "n" ? "\n"
                : args.ElementAtOrDefault(m.Groups[1].Success ? int.Parse(m.Groups[1].Value) - 1 : next++)?.ToString() ?? "null");
        }

        public static View Inflate(Context context, int resource, ViewGroup root, bool attachToRoot)
        {
            string name = NameOf("Layout", resource) ?? throw new Resources.NotFoundException("Resource ID #0x" + resource.ToString("x"));
            var view = Create(context, XDocument.Load(Path.Combine(Dir, "layout", name + ".xml")).Root, root);
            if (root == null || !attachToRoot)
                return view;
            root.AddView(view);
            return root;
        }

        /// <summary>
        /// Only size, weight, id, text and orientation are read from the XML here; LayoutInflater
        /// applies every attribute the view supports.
        /// </summary>
        static View Create(Context context, XElement e, ViewGroup parent)
        {
            string n = e.Name.LocalName, v;
            var names = n.Contains('.') ? new[] { n.StartsWith("com.") ? n.Substring(4) : n } : new[] { "Android.Widget." + n, "Android.Views." + n };
            var type = names.SelectMany(x => new[] { typeof(View).Assembly, Host.HostEnvironment.AppAssembly }.Select(a => a?.GetType(x, false, true))).FirstOrDefault(t => t != null);
            var view = (View)Activator.CreateInstance(type ?? throw new InvalidOperationException("Error inflating class " + n), context);
            int w = Size((string)e.Attribute(A + "layout_width")), h = Size((string)e.Attribute(A + "layout_height"));
            view.LayoutParameters = parent is LinearLayout ? new LinearLayout.LayoutParams(w, h, float.Parse((string)e.Attribute(A + "layout_weight") ?? "0", CultureInfo.InvariantCulture))
                : parent is RelativeLayout ? new RelativeLayout.LayoutParams(w, h) : new ViewGroup.LayoutParams(w, h);
            if ((v = (string)e.Attribute(A + "id")) != null)
                view.Id = ids.Value.GetValueOrDefault("Id/" + v.Substring(v.IndexOf('/') + 1));
            if (view is TextView tv && (v = (string)e.Attribute(A + "text")) != null)
                tv.Text = v.StartsWith("@string/") ? strings.Value.GetValueOrDefault(v.Substring(8), v) : v;
            if (view is LinearLayout ll)
                ll.Orientation = (string)e.Attribute(A + "orientation") == "vertical" ? Widget.Orientation.Vertical : Widget.Orientation.Horizontal;
            foreach (var c in e.Elements())
                ((ViewGroup)view).AddView(Create(context, c, (ViewGroup)view));
            return view;
        }

        /// <summary>
        /// Every unit but px, sp included, is scaled by Density alone, and a missing size gives
        /// WrapContent where Android throws.
        /// </summary>
        static int Size(string v) => v == "match_parent" || v == "fill_parent" ? ViewGroup.LayoutParams.MatchParent
            : float.TryParse(Regex.Replace(v ?? "", "[a-z]+$", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? (int)(v.EndsWith("px") ? f : f * Resources.System.DisplayMetrics.Density) : ViewGroup.LayoutParams.WrapContent;
    }
}
