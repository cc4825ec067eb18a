/*
 * Holds one shared instance whose only action pushes the application selection form onto the form
 * stack.
 */
using Alnotor.CompactForms;

namespace Alnotor.Warehouse.Compact.Infrastructure.AppSelection
{
    public class AppsOps
    {
        private static readonly AppsOps _instance = new AppsOps();

        public static AppsOps GetAppOps()
        {
            return _instance;
        }

        /// <summary>Opens the list of applications to connect to.</summary>
        public void OpenConnectionToBaseForm()
        {
            FormStack.Show(typeof(AppSelectionForm));
        }
    }
}
