/*
 * Reads an Android system property by running the getprop command and returning its trimmed
 * output.
 */
using System;
using System.IO;

namespace Alnotor.Warehouse.Compact
{
    /// <summary>
    /// Android system properties, read with getprop.
    /// </summary>
    public static class SysProp
    {
        /// <summary>The property's value, "" when unset or unreadable.</summary>
        public static string GetProp(string key)
        {
            try
            {
                var process = global::Java.Lang.Runtime.GetRuntime().Exec("getprop " + key);
                using (var reader = new StreamReader(process.InputStream))
                {
                    // The output is read to the end before WaitFor, and Trim drops the trailing
                    // newline. Any failure is logged at debug level and gives an empty string, the
                    // same result as an unset property.
                    var value = reader.ReadToEnd().Trim();
                    process.WaitFor();
                    return value;
                }
            }
            catch (Exception ex)
            {
                Log.Write("getprop " + key, ex, Log.LogType.DEBUG);
                return "";
            }
        }
    }
}
