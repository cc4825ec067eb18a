using Android.Views;

namespace Alnotor.Warehouse
{
    /// <summary>The running operation's session: its document and the view the steps work in.</summary>
    public class ActionSession
    {
        public static ActionSession ActiveSession { get; set; }

        public Document Document { get; set; }

        public ViewGroup Workspace { get; set; }
    }
}
