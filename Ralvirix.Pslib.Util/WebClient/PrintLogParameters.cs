using System;

namespace Ralvirix.Pslib.Util.WebClient
{
    /// <summary>
    /// A Class for the PrintLog  Parameter.
    /// </summary>
    public class PrintLogParameters
    {
        /// <summary>
        /// Return the Print time.
        /// </summary>
        public String PrintTimestamp { get; set; }

        /// <summary>
        /// Return the job name.
        /// </summary>
        public String JobName { get; set; }

        /// <summary>
        /// Return the User's name.
        /// </summary>
        public String UserName { get; set; }

        /// <summary>
        ///  Return  number of printed sheets.
        /// </summary>
        public String PaperCount { get; set; }
        /// <summary>
        ///  Return the number of Printed Pages.
        /// </summary>
        public String PageCount { get; set; }

        /// <summary>
        /// Return the number of copies of the document.
        /// </summary>
        public String Copies { get; set; }

        /// <summary>
        /// Return the printer name.
        /// </summary>
        public String PrinterName { get; set; }

        /// <summary>
        /// Returns a color print.
        /// </summary>
        public String Color { get; set; }

        /// <summary>
        /// Returns duplex printing.
        /// </summary>
        public String Duplex { get; set; }

        /// <summary>
        /// Returns N-Upprint.
        /// </summary>
        public String NUp { get; set; }
    }
}
