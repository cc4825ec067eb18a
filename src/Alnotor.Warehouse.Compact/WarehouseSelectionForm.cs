/*
 * Builds one button for each of the current user's warehouses. Pressing a button sets
 * MainApp.CurrentWarehouse, which raises its changed event, and closes the form.
 */
using Alnotor.CompactForms;

namespace Alnotor.Warehouse.Compact
{
    /// <summary>The current user's warehouses as buttons; the chosen one becomes MainApp.CurrentWarehouse.</summary>
    public class WarehouseSelectionForm : Form
    {
        protected override void OnLoad()
        {
            Text = LR.Get("Select warehouse");
            var user = MainApp.CurrentUser;
            // With no user logged in, the form shows only its title.
            if (user == null)
            {
                return;
            }

            for (int i = 0; i < user.WarehouseIds.Count; i++)
            {
                var warehouse = user.GetWarehouse(i);
                // Null results from GetWarehouse are skipped, so there can be fewer buttons than
                // warehouse ids.
                if (warehouse != null)
                {
                    AddButton(warehouse.ToString(), () =>
                    {
                        MainApp.CurrentWarehouse = warehouse;
                        Close();
                    });
                }
            }
        }
    }
}
