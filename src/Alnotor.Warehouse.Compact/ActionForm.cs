/*
 * Form for one step of the current ActionWorkflow, which is captured at construction. It shows the
 * operation and action names, plus the active session's document type. Next closes normally;
 * Cancel, Escape or a database-link scan close with Canceled set, and callers read Canceled and
 * StoppedByBarcode afterwards.
 */
using Alnotor.CompactForms;
using Alnotor.Warehouse.TaskRunning;

namespace Alnotor.Warehouse.Compact
{
    /// <summary>An interactive workflow step: Next continues the workflow, Cancel stops it.</summary>
    public class ActionForm : Form
    {
        public ActionForm()
        {
            // Read once, so a workflow set as current later is not seen by this form. Null
            // workflow or names fall back to "Operation" and an empty label.
            Workflow = ActionWorkflow.Current;
        }

        public ActionWorkflow Workflow { get; private set; }

        public bool Canceled { get; private set; }

        public bool StoppedByBarcode { get; private set; }

        protected override void OnLoad()
        {
            Text = Workflow?.Operation?.Name ?? LR.Get("Operation");
            AddLabel(Workflow?.CurrentAction?.Name ?? "");

            var session = ActionSession.ActiveSession;
            if (session != null)
            {
                // Hands the active session this form's content area as its workspace.
                session.Workspace = Content;
                AddLabel(LR.Get("Document") + ": " + session.Document?.DocumentTypeName);
            }

            AddButton(LR.Get("Next"), Close);
            AddButton(LR.Get("Cancel"), Cancel);
        }

        /// <summary>A database link scanned instead of doing the step stops the workflow.</summary>
        public override void OnBarcodeScan(string barcode)
        {
            // Case-sensitive prefix check; any other barcode is ignored and the form stays open.
            if (barcode.StartsWith("mobilesmarts://"))
            {
                StoppedByBarcode = true;
                Cancel();
            }
        }

        public override void OnEscape()
        {
            Cancel();
        }

        private void Cancel()
        {
            Canceled = true;
            // Canceled is set before Close, so it is already true when the form closes.
            Close();
        }
    }
}
