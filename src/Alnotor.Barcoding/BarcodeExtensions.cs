/*
 * Classifies raw barcode text; the one test here recognises Wi-Fi credential barcodes by their
 * prefix.
 */
using System;

namespace Alnotor.Barcoding
{
    public static class BarcodeExtensions
    {
        // Wi-Fi credentials barcode: WIFI:T:WPA;S:name;P:password;;
        public static bool IsBarcodeWiFiConnection(this string barcode)
        {
            // A null barcode gives false, and the prefix test ignores case, so "wifi:S:x;;"
            // matches as well.
            return barcode != null && barcode.StartsWith("WIFI:", StringComparison.OrdinalIgnoreCase);
        }
    }
}
