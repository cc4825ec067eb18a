namespace Alnotor.Warehouse.TaskRunning
{
    /// <summary>A step made of steps, run in order.</summary>
    public class GroupAction : Action
    {
        public GroupAction()
        {
            Actions = new ActionCollection();
        }

        public ActionCollection Actions { get; set; }

        public override void Run(ActionWorkflow workflow)
        {
            workflow.RunActions(Actions);
        }
    }
}
