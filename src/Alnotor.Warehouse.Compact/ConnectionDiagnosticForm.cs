/*
 * Form listing the server addresses an application uses and whether each one answers.
 * StartDiagnosticForm builds the list, stores it in a static pending field and shows the form; the
 * constructor copies that field, so storing must come before construction. Check probes each
 * address in turn on the calling thread, updating its label before and after.
 */
using System;
using System.Collections.Generic;
using Alnotor.CompactForms;
using Android.Widget;

namespace Alnotor.Warehouse.Compact
{
    /// <summary>The server addresses of the application and whether each answers; Retry, Close.</summary>
    public class ConnectionDiagnosticForm : Form
    {
        private static readonly object _lock = new object();
        /// <summary>
        /// Not cleared after use, so a form built without a new StartDiagnosticForm call shows the
        /// last list again.
        /// </summary>
        private static string[] _pendingAddresses;
        private readonly string[] _addresses;
        private readonly List<TextView> _results = new List<TextView>();

        public ConnectionDiagnosticForm()
        {
            // No pending list gives an empty array.
            _addresses = _pendingAddresses ?? new string[0];
        }

        public static void StartDiagnosticForm(bool isCloudExchangeMode, string msServerAddress, string safeDataServerUrl)
        {
            var addresses = new List<string>();
            var cloudUrl = isCloudExchangeMode ? Alnotor.Connectivity.CloudLite.CloudLiteHelper.Instance.ConnectionUrl : null;
            foreach (var address in new[] { msServerAddress, safeDataServerUrl, cloudUrl })
            {
                if (!string.IsNullOrEmpty(address))
                {
                    addresses.Add(address.Contains("://") ? address : "http://" + address);
                }
            }

            lock (_lock)
            {
                // The lock pairs each call's store with its Show, so concurrent calls do not
                // interleave those two steps.
                _pendingAddresses = addresses.ToArray();
                FormStack.Show(typeof(ConnectionDiagnosticForm));
            }
        }

        protected override void OnLoad()
        {
            Text = LR.Get("Connection diagnostic");
            AddLabel(LR.Get("The database could not be opened."));
            // With no addresses, Check's loop does nothing and Retry has no effect.
            if (_addresses.Length == 0)
            {
                AddLabel(LR.Get("No server address is set."));
            }

            foreach (var address in _addresses)
            {
                _results.Add(AddLabel(address));
            }

            AddButton(LR.Get("Retry"), Check);
            AddButton(LR.Get("Close"), Close);
            Check();
        }

        public override void OnEscape()
        {
            Close();
        }

        /// <summary>On the UI thread, as the server-wait dialog of BaseForm expects for "CheckConnection".</summary>
        private void Check()
        {
            for (int i = 0; i < _addresses.Length; i++)
            {
                _results[i].Text = _addresses[i] + ": " + LR.Get("checking...");
                var service = ManagerService.GetService(_addresses[i]);
                // An address for which no service is returned is reported as not answering. Index
                // i pairs labels with addresses because OnLoad added one label per address in the
                // same order.
                var answers = service != null && service.CheckConnection();
                _results[i].Text = _addresses[i] + ": " + (answers ? LR.Get("answers") : LR.Get("does not answer"));
            }
        }
    }
}
