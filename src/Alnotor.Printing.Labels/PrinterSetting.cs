namespace Alnotor.Printing.Labels
{
    /// <summary>
    /// A label printer setting; its assembly carries the printer model list (PrinterModels.xml).
    /// </summary>
    public class PrinterSetting
    {
        public const string ModelsResourceName = "Alnotor.Warehouse.Compact.PrintingLblLabels.PrinterModels.xml";

        public string Model { get; set; }
    }
}
