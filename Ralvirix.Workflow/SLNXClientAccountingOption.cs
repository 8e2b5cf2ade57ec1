/*
 * Holds a printer name and a per-job printer selection flag.
 */
namespace Ralvirix.ClientPortal.Workflow
{
    public class SLNXClientAccountingOption
    {
        public string PrinterName { get; set; }
        public bool SelectPrinterEachJob { get; set; }
    }
}
