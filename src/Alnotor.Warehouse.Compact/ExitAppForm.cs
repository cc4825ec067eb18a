using Alnotor.CompactForms;

namespace Alnotor.Warehouse.Compact
{
    /// <summary>Asks whether to end the application; Yes sets Session["EndApp"] (the main form then closes too).</summary>
    public class ExitAppForm : Form
    {
        protected override void OnLoad()
        {
            Text = LR.Get("Exit");
            AddLabel(LR.Get("Exit the application?"));
            AddButton(LR.Get("Yes"), () =>
            {
                FormStack.Session["EndApp"] = true;
                Close();
            });
            AddButton(LR.Get("No"), Close);
        }

        public override void OnEscape()
        {
            Close();
        }
    }
}
