/*
 * Lists the end states a workflow reports through WorkflowEventArgs.
 */
namespace Alnotor.Warehouse.TaskRunning
{
    /// <summary>How a workflow ended.</summary>
    public enum ApplicationState
    {
        Finished,
        Canceled,
        Error,
        StopByInstantAputBarcode,
    }
}
