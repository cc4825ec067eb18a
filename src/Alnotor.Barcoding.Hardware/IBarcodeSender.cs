/*
 * Contract for a barcode source that raises Scan for each read.
 */
using System;

namespace Alnotor.Barcoding.Hardware
{
    public interface IBarcodeSender
    {
        event EventHandler<ScanEventArgs> Scan;
    }
}
