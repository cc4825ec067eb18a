/*
 * Carries the state a workflow ended in to its event handlers; the state is fixed at construction.
 */
using System;

namespace Alnotor.Warehouse.TaskRunning
{
    public class WorkflowEventArgs : EventArgs
    {
        public WorkflowEventArgs(ApplicationState state)
        {
            State = state;
        }

        public ApplicationState State { get; private set; }
    }
}
