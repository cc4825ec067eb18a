/*
 * Runs an operation's steps on a background thread and turns the way they stop into an
 * ApplicationState. A normal end gives Finished. An OperationCanceledException gives Canceled, or
 * StopByInstantAputBarcode when the last ActionForm shown was stopped by a barcode. Any other
 * exception gives Error. Steps call back into RunActions for nested groups and into ShowActionForm
 * for interactive steps. Ended is raised on the workflow thread after the document is saved and
 * the session released.
 */
using System;
using System.Threading;
using Alnotor.CompactForms;
using Alnotor.Warehouse.Compact;

namespace Alnotor.Warehouse.TaskRunning
{
    /// <summary>
    /// Runs the steps of an operation in order on a thread of its own. An interactive step shows ActionForm and waits
    /// until it is closed; an operation with a document type opens a document held by ActionSession.ActiveSession until
    /// the end; a failing step ends the workflow and shows ShowErrorForm. Ended tells how it ended.
    /// </summary>
    public class ActionWorkflow
    {
        private readonly Document _document;
        /// <summary>
        /// Overwritten by every ActionForm that closes, so only the last form shown decides whether
        /// a cancellation counts as a barcode stop.
        /// </summary>
        private bool _stoppedByBarcode;

        private ActionWorkflow(Operation operation, Document document)
        {
            Operation = operation;
            _document = document;
        }

        public event EventHandler<WorkflowEventArgs> Ended;

        /// <summary>The workflow whose interactive step is being shown (read by ActionForm).</summary>
        public static ActionWorkflow Current { get; private set; }

        public Operation Operation { get; private set; }

        public Action CurrentAction { get; private set; }

        public static ActionWorkflow Create(Operation operation, Document document)
        {
            return new ActionWorkflow(operation, document);
        }

        public void Start()
        {
            var thread = new Thread(Run);
            // A background thread does not keep the process alive, so a workflow still waiting on
            // a form ends with the app.
            thread.IsBackground = true;
            thread.Name = "Workflow " + Operation?.Name;
            thread.Start();
        }

        private void Run()
        {
            var state = ApplicationState.Finished;
            string error = null;
            ActionSession session = null;
            try
            {
                Log.Write("Workflow started: " + Operation.Name);
                session = OpenSession();
                RunActions(Operation.Actions);
            }
            catch (OperationCanceledException)
            {
                state = _stoppedByBarcode ? ApplicationState.StopByInstantAputBarcode : ApplicationState.Canceled;
            }
            catch (Exception ex)
            {
                Log.Write("Workflow " + Operation?.Name, ex);
                state = ApplicationState.Error;
                error = ex.Message;
            }
            finally
            {
                if (session != null)
                {
                    // The document is persisted only when every step ran to the end; a cancelled
                    // or failed workflow discards it. A failed save turns Finished into Error,
                    // carrying the storage message.
                    if (state == ApplicationState.Finished)
                    {
                        error = TryPersist(session.Document);
                        state = error == null ? state : ApplicationState.Error;
                    }
                    // A session opened while another was active never became ActiveSession, so
                    // this check leaves the outer operation's session in place.
                    if (ActionSession.ActiveSession == session)
                    {
                        ActionSession.ActiveSession = null;
                    }
                }
            }

            Log.Write("Workflow ended: " + Operation?.Name + " (" + state + ")");
            // A throwing Ended handler is only logged, so the error form below is still shown,
            // after the handlers have seen the final state.
            try
            {
                Ended?.Invoke(this, new WorkflowEventArgs(state));
            }
            catch (Exception ex)
            {
                Log.Write("Workflow Ended handler", ex);
            }

            if (error != null)
            {
                ShowErrorForm.Show(error);
            }
        }

        private ActionSession OpenSession()
        {
            var document = _document;
            // A document passed to Create is used as it is. Otherwise a document is created only
            // for an operation with a document type; its fresh id is 32 hex digits, since the N
            // format has no hyphens.
            if (document == null && !string.IsNullOrEmpty(Operation.DocumentTypeName))
            {
                document = new Document
                {
                    Id = Guid.NewGuid().ToString("N"),
                    DocumentTypeName = Operation.DocumentTypeName,
                    DocumentType = Environment.FindDocumentType(Operation.DocumentTypeName),
                    OperationName = Operation.Name,
                    UserId = MainApp.CurrentUser?.Id,
                    WarehouseId = MainApp.CurrentWarehouseId,
                };
            }

            if (document == null)
            {
                // An operation with no document type and no given document runs without a session,
                // and Run then skips saving.
                return null;
            }

            var session = new ActionSession { Document = document };
            // an asynchronous operation started inside a running one keeps its document to itself
            if (ActionSession.ActiveSession == null)
            {
                ActionSession.ActiveSession = session;
            }
            return session;
        }

        private static string TryPersist(Document document)
        {
            try
            {
                DocumentStorage.Persist(document);
                return null;
            }
            catch (Exception ex)
            {
                Log.Write("DocumentStorage.Persist", ex);
                return ex.Message;
            }
        }

        internal void RunActions(ActionCollection actions)
        {
            if (actions == null)
            {
                return;
            }

            foreach (var action in actions)
            {
                // Set before each step, including the steps a group runs, so after the loop it
                // still names the last step run.
                CurrentAction = action;
                action.Run(this);
            }
        }

        /// <summary>Shows ActionForm for the step and blocks until it is closed; a cancelled form stops the workflow.</summary>
        internal void ShowActionForm(Action action)
        {
            bool canceled;
            try
            {
                CurrentAction = action;
                Current = this;
                // Blocks this workflow thread until the form closes.
                var form = (ActionForm)FormStack.ShowAndWait(typeof(ActionForm));
                canceled = form.Canceled;
                _stoppedByBarcode = form.StoppedByBarcode;
            }
            finally
            {
                // Cleared even when showing the form throws. Another workflow that has since set
                // Current keeps it.
                if (Current == this)
                {
                    Current = null;
                }
            }

            if (canceled)
            {
                // Unwinds every enclosing RunActions, including those of groups, up to Run, which
                // maps it to Canceled or the barcode state.
                throw new OperationCanceledException();
            }
        }
    }
}
