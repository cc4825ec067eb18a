/*
 * Runs a named operation as a step, looking it up again in Environment.Operations each time it
 * runs.
 */
namespace Alnotor.Warehouse.TaskRunning
{
    /// <summary>A step that runs another operation (in a workflow of its own when IsAsync).</summary>
    public class OperationAction : Action
    {
        public string OperationName { get; set; }

        public bool IsAsync { get; set; }

        public Operation Operation
        {
            get { return Environment.Operations.FindByName(OperationName); }
        }

        public override void Run(ActionWorkflow workflow)
        {
            var op = Operation;
            if (op == null)
            {
                // A name that matches no operation stops the step with an exception.
                throw new System.InvalidOperationException(string.Format(LR.Get("Operation '{0}' not found"), OperationName));
            }

            // When async, the operation is handed to a new workflow of its own; otherwise its
            // steps run inside the current workflow.
            if (IsAsync)
            {
                ActionWorkflow.Create(op, null).Start();
            }
            else
            {
                workflow.RunActions(op.Actions);
            }
        }
    }
}
