/*
 * Reads a scanned Wi-Fi barcode from the form session, splits it into keyed fields and shows the
 * network name. On Connect it registers and enables that network through WifiManager and reports
 * the result in a status label. Parse walks the text after the "WIFI:" prefix one character at a
 * time: a backslash escapes the next character and a semicolon ends a field. Add keeps only the
 * parts that have a key before a colon. Field returns "" for absent keys, so missing data shows up
 * as empty text instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Alnotor.CompactForms;
using Android.Content;
using Android.Net.Wifi;
using Android.Widget;

namespace Alnotor.Warehouse.Compact.Forms
{
    /// <summary>
    /// Connects to the Wi-Fi network of a scanned "WIFI:S:ssid;T:WPA;P:password;;" barcode (Session["BarcodeData"]).
    /// </summary>
    public class WiFiConnectionForm : Form
    {
        private Dictionary<string, string> _fields;
        private TextView _status;

        protected override void OnLoad()
        {
            Text = LR.Get("Wi-Fi connection");
            // Data that is not a string, is absent or lacks the prefix gives an empty dictionary,
            // so the network label ends empty.
            _fields = Parse(FormStack.Session["BarcodeData"] as string);
            AddLabel(LR.Get("Network") + ": " + Field("S"));
            _status = AddLabel("");
            AddButton(LR.Get("Connect"), Connect);
            AddButton(LR.Get("Close"), Close);
        }

        public override void OnEscape()
        {
            Close();
        }

        private string Field(string key)
        {
            string value;
            return _fields.TryGetValue(key, out value) ? value : "";
        }

        private void Connect()
        {
            try
            {
                var wifi = (WifiManager)Context.GetSystemService(Context.WifiService);
                var config = new WifiConfiguration();
                // WifiConfiguration takes text SSIDs and keys wrapped in double quotes.
                config.Ssid = "\"" + Field("S") + "\"";
                // A missing T or a T of "nopass" in any case is treated as an open network, so no
                // key is set.
                if (Field("T") != "" && !Field("T").Equals("nopass", StringComparison.OrdinalIgnoreCase))
                {
                    config.PreSharedKey = "\"" + Field("P") + "\"";
                }

                var id = wifi.AddNetwork(config);
                // Short-circuits: AddNetwork gives a negative id on failure, EnableNetwork runs
                // only for a valid id, and Reconnect runs only if enabling succeeded.
                var ok = id >= 0 && wifi.EnableNetwork(id, true) && wifi.Reconnect();
                _status.Text = ok ? LR.Get("Connected") : LR.Get("Connection failed");
            }
            catch (Exception ex)
            {
                Log.Write("WiFiConnectionForm", ex);
                _status.Text = LR.Get("Connection failed");
            }
        }

        /// <summary>Fields of a WIFI: barcode (S, T, P, H), with \ escapes.</summary>
        private static Dictionary<string, string> Parse(string barcode)
        {
            var result = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(barcode) || !barcode.StartsWith("WIFI:", StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }

            var part = new StringBuilder();
            var text = barcode.Substring(5);
            for (int i = 0; i < text.Length; i++)
            {
                var c = text[i];
                // A backslash as the last character has nothing to escape, so it falls through and
                // is kept literally. For example, "S:a\;b;" gives S = "a;b".
                if (c == '\\' && i + 1 < text.Length)
                {
                    part.Append(text[++i]);
                }
                else if (c == ';')
                {
                    Add(result, part.ToString());
                    part.Clear();
                }
                else
                {
                    part.Append(c);
                }
            }
            // The last part is added even without a closing ';'. An empty trailing part has no
            // colon, so Add drops it.
            Add(result, part.ToString());
            return result;
        }

        private static void Add(Dictionary<string, string> fields, string part)
        {
            var colon = part.IndexOf(':');
            // Parts with no key, such as ":x", or with no colon are skipped. Keys are upper-cased,
            // so "s:" counts as S, and a later duplicate overwrites an earlier one. The value
            // keeps any further colons: "P:a:b" gives P = "a:b".
            if (colon > 0)
            {
                fields[part.Substring(0, colon).ToUpperInvariant()] = part.Substring(colon + 1);
            }
        }
    }
}
