namespace Alnotor.Infrastructure
{
    /// <summary>
    /// An update check result kept until the main activity can show it.
    /// </summary>
    public class CheckUpdateStatus
    {
        public CheckUpdateState State { get; set; }

        public CheckUpdate.SoftwareVersionDescription SoftwareVersionDescription { get; set; }
    }
}
