namespace Ralvirix.Pslib.Util.WebClient
{
    /// <summary>
    /// Device status of a printer, shown next to the printer list
    /// </summary>
    public enum PrinterStatus
    {
        /// <summary>Not known</summary>
        Unknown,
        /// <summary>Ready to print</summary>
        Ready,
        /// <summary>Printing or busy</summary>
        Printing,
        /// <summary>Needs attention soon (e.g. toner low)</summary>
        Warning,
        /// <summary>Cannot print (e.g. paper out, paper jam)</summary>
        Error,
        /// <summary>Offline or not available</summary>
        Offline,
    }
}
