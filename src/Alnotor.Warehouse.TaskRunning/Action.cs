/*
 * Defines the base workflow step and builds steps from XML. The element's local name picks
 * OperationAction, LoginAction, GroupAction or a plain Action, and every kind takes its Name from
 * the Name attribute. When run, a plain step only logs its name, unless Interactive makes the
 * workflow show its form.
 */
using System.Xml.Linq;

namespace Alnotor.Warehouse.TaskRunning
{
    /// <summary>
    /// A workflow step. A plain step only has a name; an interactive one shows ActionForm and waits for it.
    /// </summary>
    public class Action
    {
        public string Name { get; set; }

        public virtual bool Interactive { get; set; }

        public virtual void Run(ActionWorkflow workflow)
        {
            if (Interactive)
            {
                workflow.ShowActionForm(this);
            }
            else
            {
                Log.Write("Action: " + Name);
            }
        }

        internal static Action FromXml(XElement e)
        {
            Action action;
            switch (e.Name.LocalName)
            {
                // A missing IsAsync attribute means false, so by default the operation runs inline
                // in the calling workflow.
                case "OperationAction":
                    action = new OperationAction
                    {
                        OperationName = (string)e.Attribute("Operation"),
                        IsAsync = (bool?)e.Attribute("IsAsync") ?? false,
                    };
                    break;
                case "LoginAction":
                    action = new LoginAction();
                    break;
                case "GroupAction":
                    // Child steps are read recursively, so groups can nest inside groups.
                    action = new GroupAction { Actions = ActionCollection.FromXml(e) };
                    break;
                // Any other element name, Action included, becomes a plain step, and only this
                // kind of step reads Interactive.
                default:
                    action = new Action { Interactive = (bool?)e.Attribute("Interactive") ?? false };
                    break;
            }
            action.Name = (string)e.Attribute("Name");
            return action;
        }
    }
}
