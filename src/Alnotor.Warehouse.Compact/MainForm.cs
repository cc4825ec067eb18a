/*
 * Builds the main menu from the current application, user, warehouse and the current group's
 * operations, and starts a chosen operation as an action workflow. Its buttons close the form,
 * flag a change of application in the session, or open ExitAppForm. A FormStack.Closed handler
 * also closes this form when ExitAppForm closes with MainApp.EndAppFlag set.
 */
using System;
using Alnotor.CompactForms;
using Alnotor.Warehouse.TaskRunning;

namespace Alnotor.Warehouse.Compact
{
    /// <summary>
    /// Main menu: the user and warehouse, a button per operation of the user's group, Change application, Log out, Exit.
    /// </summary>
    public class MainForm : Form
    {
        protected override void OnLoad()
        {
            Text = MainApp.CurrentApp?.ToString() ?? LR.Get("Main menu");
            AddLabel(LR.Get("User") + ": " + MainApp.CurrentUser);
            AddLabel(LR.Get("Warehouse") + ": " + MainApp.CurrentWarehouse);

            var group = MainApp.CurrentGroup;
            if (group != null)
            {
                foreach (var operation in group.GetOperations())
                {
                    // Each foreach iteration has its own operation variable, so every button runs
                    // its own operation.
                    AddButton(operation.Name, () => RunOperation(operation));
                }
            }

            AddButton(LR.Get("Change application"), () =>
            {
                FormStack.Session["ChangeApp"] = true;
                Close();
            });
            AddButton(LR.Get("Log out"), Close);
            AddButton(LR.Get("Exit"), () => FormStack.Show(typeof(ExitAppForm)));

            // Each load adds this handler, and FormStack_Closed removes it when this form, or the
            // ending exit form, closes.
            FormStack.Closed += FormStack_Closed;
        }

        private static void RunOperation(Operation op)
        {
            op.ParentActivity = FormStack.OwnerForm;
            FormStack.Session["editedDocument"] = op;
            ActionWorkflow.Create(op, null).Start();
        }

        private void FormStack_Closed(object sender, EventArgs e)
        {
            if (sender == this)
            {
                FormStack.Closed -= FormStack_Closed;
            }
            else if (sender is ExitAppForm && MainApp.EndAppFlag)
            {
                FormStack.Closed -= FormStack_Closed;
                Close();
            }
        }
    }
}
