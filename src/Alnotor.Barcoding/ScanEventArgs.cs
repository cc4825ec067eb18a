/*
 * Carries one scanned barcode string to Scan handlers, with a Handled flag that starts false and
 * that handlers may set.
 */
using System;

namespace Alnotor.Barcoding
{
    public class ScanEventArgs : EventArgs
    {
        public ScanEventArgs(string barcodeData)
        {
            BarcodeData = barcodeData;
        }

        public string BarcodeData { get; }

        public bool Handled { get; set; }
    }
}
