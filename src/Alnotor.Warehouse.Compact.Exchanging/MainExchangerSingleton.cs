namespace Alnotor.Warehouse.Compact.Exchanging
{
    /// <summary>
    /// The exchange with the server and where it shows its progress.
    /// </summary>
    public class MainExchangerSingleton
    {
        private static readonly MainExchangerSingleton _current = new MainExchangerSingleton();

        public static MainExchangerSingleton Current
        {
            get { return _current; }
        }

        /// <summary>The progress display (null: the action bar animation through DataStorage events).</summary>
        public object ProgressDisplay { get; private set; }

        public void InitExchangeProgressDisplay(object display)
        {
            ProgressDisplay = display;
        }
    }
}
