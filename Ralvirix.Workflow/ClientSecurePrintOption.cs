/*
 * Holds a printer name and a storage mode, both as strings.
 */
namespace Ralvirix.ClientPortal.Workflow
{
    public class ClientSecurePrintOption
    {
        public string PrinterName { get; set; }
        public string StorageMode { get; set; }
    }
}
