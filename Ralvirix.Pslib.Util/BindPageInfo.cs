using System;

namespace Ralvirix.Pslib.Util
{
    /// <summary>
    /// Class for the page information
    /// </summary>
    public class BindPageInfo
    {
        /// <summary>
        /// Class Constructor for the page information
        /// </summary>
        /// <param name="pagepath">Page path</param>
        /// <param name="inputXPSPagePrintTicketList">XPS page print ticket information about the page</param>
        /// <param name="docIndex">Index of the document to which the page belongs</param>
        public BindPageInfo(string pagepath, string inputXPSPagePrintTicketList, int docIndex)
        {
            // No argument is validated. Nothing checks that a document with index docIndex exists.
            this.Pagepath = pagepath;
            this.InputXPSPagePrintTicketList = inputXPSPagePrintTicketList;
            this.DocIndex = docIndex;
        }

        /// <summary>
        /// Page path
        /// </summary>
        public string Pagepath
        {
            get;
            set;
        }

        /// <summary>
        /// XPS page print ticket information about the page.<br />
        /// A column containing list of an XPS Page ticket per page.
        /// </summary>
        public string InputXPSPagePrintTicketList
        {
            get;
            set;
        }

        /// <summary>
        /// Information of the document which the page belongs to
        /// </summary>
        public int DocIndex
        {
            get;
            set;
        }
    }
}
