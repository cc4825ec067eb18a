using Alnotor.Infrastructure;

namespace Alnotor.Warehouse.Compact
{
    /// <summary>
    /// The opened actions application (database); null while none is open.
    /// </summary>
    public class ActionsApplication
    {
        public ActionsApplication(AppInstanceInfo info)
        {
            Info = info;
        }

        public static ActionsApplication Current { get; set; }

        public AppInstanceInfo Info { get; private set; }
    }
}
