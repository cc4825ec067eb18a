/*
 * Gives every device model a common base. Subclasses override the virtual device traits, such as
 * arrow keys, custom enter and escape keys and the preferred screen layout. The base also holds a
 * scanner on/off switch and a kiosk lock flag, and defines the route a scanned barcode takes. A
 * device's scanner code calls RaiseScan, which offers the barcode to PreviewScan, then to Scan,
 * then to the current form, and stops at the first one that sets Handled.
 */
using System;
using Android.Content.PM;
using Android.Views;
using Alnotor.Barcoding;
using Alnotor.Barcoding.Hardware;
using Alnotor.CompactForms;

namespace Alnotor.Warehouse.Compact
{
    // Base of every device: the scanner and the device traits the app adapts to.
    public abstract class MobileComputer : IBarcodeSender, IDisposable
    {
        public class BarcodeScanner
        {
            public bool IsTurnedOn { get; internal set; } = true;
        }

        /// <summary>
        /// Created on the first read of Scanner, and only when IsHardwareScanner is true; otherwise
        /// Scanner stays null and the turn-on and turn-off methods do nothing.
        /// </summary>
        private BarcodeScanner _scanner;

        public event EventHandler<ScanEventArgs> PreviewScan;
        public event EventHandler<ScanEventArgs> Scan;

        public bool IsDisposed { get; private set; }
        public bool IsLocked { get; private set; }

        public virtual bool IsConnected => true;
        public virtual bool IsHardwareScanner => true;
        public BarcodeScanner Scanner => IsHardwareScanner ? (_scanner ??= new BarcodeScanner()) : null;

        public virtual bool HasArrows => false;
        public virtual bool IsPriceChecker => false;
        public virtual Keycode? CustomEnterKeyCode => null;
        public virtual Keycode? CustomEscapeKeyCode => null;
        public virtual ScreenOrientation? PreferredScreenOrientation => null;
        public virtual bool? PreferredBottomPanelHidden => null;
        public virtual bool? PreferredLeftMenuLandscapeHidden => null;
        public virtual bool? PreferredActionBarHidden => null;

        public virtual void TurnOnScanner()
        {
            if (Scanner != null)
                Scanner.IsTurnedOn = true;
        }

        public virtual void TurnOffScanner()
        {
            if (Scanner != null)
                Scanner.IsTurnedOn = false;
        }

        public virtual void EnterLockMode()
        {
            IsLocked = true;
            Log.Write("Kiosk lock mode on");
        }

        public virtual void ExitLockMode()
        {
            IsLocked = false;
            Log.Write("Kiosk lock mode off");
        }

        // A scanned barcode: PreviewScan, then Scan, then the current form.
        public void RaiseScan(string data)
        {
            Log.Write("Scan: " + data);
            var args = new ScanEventArgs(data);
            PreviewScan?.Invoke(this, args);
            // A PreviewScan handler that sets Handled keeps the barcode away from Scan subscribers
            // and from the form.
            if (args.Handled)
                return;

            Scan?.Invoke(this, args);
            if (args.Handled)
                return;

            // The form call goes through FormStack.InvokeIfNeeded, and Current is read again
            // inside it because it may change before the call runs.
            if (FormStack.Current != null)
                FormStack.InvokeIfNeeded(() => FormStack.Current?.OnBarcodeScan(data), false);
        }

        public virtual void Dispose()
        {
            // A second Dispose returns here, so TurnOffScanner runs only once.
            if (IsDisposed)
                return;
            IsDisposed = true;
            TurnOffScanner();
        }
    }
}
