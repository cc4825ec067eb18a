/*
 * Binds to a scanner plugin's Android service and counts the device as connected while the service
 * is bound. The nested connection sets and resets a manual-reset event from the service callbacks;
 * IsConnected tests it without waiting and WaitForConnection blocks on it. Dispose unbinds. Key
 * events pass through an optional strategy that may turn one event into several or none.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Alnotor.CompactForms;

namespace Alnotor.Warehouse.Compact.Plugins
{
    // A scanner driven by a plugin app: its service is bound and sends the barcodes.
    public class PluginBarcodeMobileComputer : MobileComputer, IHasKeyboardProcessingStrategy
    {
        private class Connection : Java.Lang.Object, IServiceConnection
        {
            private readonly PluginBarcodeMobileComputer _owner;

            public Connection(PluginBarcodeMobileComputer owner)
            {
                _owner = owner;
            }

            /// <summary>
            /// Runs when Android reports the binding, not when construction finishes, so a device
            /// returned by the factory methods starts out disconnected.
            /// </summary>
            public void OnServiceConnected(ComponentName name, IBinder service)
            {
                Log.Write("Plugin connected: " + _owner._intentName);
                _owner._connected.Set();
            }

            /// <summary>
            /// The binding itself survives a disconnect; Android calls OnServiceConnected again
            /// when the service restarts, which sets the event again.
            /// </summary>
            public void OnServiceDisconnected(ComponentName name)
            {
                Log.Write("Plugin disconnected: " + _owner._intentName);
                _owner._connected.Reset();
            }
        }

        private readonly string _intentName;
        private readonly Func<KeyEvent, IEnumerable<KeyEvent>> _strategy;
        private readonly ManualResetEvent _connected = new ManualResetEvent(false);
        private Connection _connection;

        private PluginBarcodeMobileComputer(string intentName, Func<KeyEvent, IEnumerable<KeyEvent>> strategy)
        {
            _intentName = intentName;
            _strategy = strategy;
        }

        public override bool IsConnected => _connected.WaitOne(0);

        public static PluginBarcodeMobileComputer ConnectPluginMobileComputer(string intentName, Func<KeyEvent, IEnumerable<KeyEvent>> strategy)
        {
            var device = new PluginBarcodeMobileComputer(intentName, strategy);
            // Falls back to an implicit intent with the bare action when no installed service
            // answers it. This factory therefore always returns a device, even one that can never
            // connect.
            device.BindPlugin(ExplicitIntent(intentName) ?? new Intent(intentName));
            return device;
        }

        // The SDK plugin answering the action, or null when none is installed.
        public static MobileComputer ConnectPluginMobileComputerByIntent(string intentAction, Func<KeyEvent, IEnumerable<KeyEvent>> strategy)
        {
            // Unlike ConnectPluginMobileComputer, a missing service gives null instead of a device
            // that never connects.
            var intent = ExplicitIntent(intentAction);
            if (intent == null)
                return null;

            var device = new PluginBarcodeMobileComputer(intentAction, strategy);
            device.BindPlugin(intent);
            return device;
        }

        // The action's intent naming the first installed service that answers it (Android 5+ binds only such), or null.
        private static Intent ExplicitIntent(string intentAction)
        {
            var services = Android.App.Application.Context.PackageManager.QueryIntentServices(new Intent(intentAction), PackageInfoFlags.Services);
            if (services == null || services.Count == 0)
                return null;

            // When several packages answer the action, only the first one in the package manager's
            // order is used.
            var service = services[0].ServiceInfo;
            var intent = new Intent(intentAction);
            intent.SetComponent(new ComponentName(service.PackageName, service.Name));
            return intent;
        }

        public bool WaitForConnection(TimeSpan timeout)
        {
            return _connected.WaitOne(timeout);
        }

        public IEnumerable<KeyEvent> GetActualEvents(KeyEvent e)
        {
            // Without a strategy, each event passes through unchanged as a one-element sequence.
            return _strategy != null ? _strategy(e) : new[] { e };
        }

        private void BindPlugin(Intent intent)
        {
            _connection = new Connection(this);
            // A failed bind is only logged; the event then stays unset and IsConnected stays
            // false.
            if (!Android.App.Application.Context.BindService(intent, _connection, Bind.AutoCreate))
                Log.Write("Plugin service not bound: " + _intentName);
        }

        public override void Dispose()
        {
            // Both factories call BindPlugin, so _connection is set. Unbinding after a failed bind
            // can throw; that is logged and swallowed so base.Dispose still runs.
            if (!IsDisposed && _connection != null)
            {
                try
                {
                    Android.App.Application.Context.UnbindService(_connection);
                }
                catch (Exception e)
                {
                    Log.Write("Plugin unbind", e);
                }
            }
            base.Dispose();
        }
    }
}
