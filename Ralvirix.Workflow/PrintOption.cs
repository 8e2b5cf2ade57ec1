/*
 * Holds a printer name, a print ticket kept as a string, and two boolean flags.
 */
namespace Ralvirix.ClientPortal.Workflow
{
    public class PrintOption
    {
        public string PrinterName { get; set; }
        public string PrintTicket { get; set; }
        public bool TrackingJob { get; set; }
        public bool OutputPrintLog { get; set; }
    }
}
