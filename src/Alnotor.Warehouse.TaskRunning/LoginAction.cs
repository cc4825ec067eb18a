using System;
using Alnotor.CompactForms;
using Alnotor.Warehouse.Compact;

namespace Alnotor.Warehouse.TaskRunning
{
    /// <summary>
    /// A step of the OnLogin handler: shows the login form and goes on once a user is in Session["currentUser"];
    /// Back on the form sets Session["BackFinish"] and ends the workflow.
    /// </summary>
    public class LoginAction : Action
    {
        public override void Run(ActionWorkflow workflow)
        {
            FormStack.Session.Remove("currentUser");
            FormStack.Session["BackFinish"] = false;
            FormStack.ShowAndWait(typeof(StepLoginForm));

            if (FormStack.Session.GetBoolean("BackFinish", false))
            {
                throw new OperationCanceledException();
            }
        }

        // BaseForm logs in when a BarcodeLoginForm closes; this one leaves it to the workflow's end
        private class StepLoginForm : BarcodeLoginForm
        {
            public override void OnEscape()
            {
                FormStack.Session["BackFinish"] = true;
                Close();
            }
        }
    }
}
