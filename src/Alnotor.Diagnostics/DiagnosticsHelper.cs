namespace Alnotor.Diagnostics
{
    public static class DiagnosticsHelper
    {
        /// <summary>Marks the start of a new application session in the log.</summary>
        public static void SetNewLog()
        {
            Log.Write("========== " + System.DateTime.Now.ToString("s") + " application selection ==========");
        }
    }
}
