using System;
using System.Collections.Generic;
using System.Printing;
using Ralvirix.Pslib.Data;
using Ralvirix.Pslib.Ptpc.RalvirixFeature;
using Ralvirix.Pslib.Util;

namespace Ralvirix.Pslib.PrintUtil
{
    /// <summary>
    /// Expands the logical pages of a print job into the physical page sides that will be printed.
    /// </summary>
    public class PhysicalPageCreator
    {
        /// <summary>
        /// Used only to label the debug log line written by Expand.
        /// </summary>
        private string _printerName;
        private string _xpsFile;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="printerName">printer name</param>
        /// <param name="xpsFile">xps file of the job</param>
        public PhysicalPageCreator(string printerName, string xpsFile)
        {
            _printerName = printerName;
            _xpsFile = xpsFile;
        }

        /// <summary>
        /// Total logical page count of the job. If null, it is read from the xps file.
        /// </summary>
        public int? TotalPage { get; set; }

        /// <summary>
        /// Creates the physical page list for a Ralvirix printer from System.Printing print tickets.
        /// </summary>
        /// <param name="jobPrintTicket">print ticket of the whole job</param>
        /// <param name="pagePrintTickets">print ticket of each logical page (the list and its items may be null)</param>
        /// <param name="exclusionPageIndices">excluded page index list (1 based)</param>
        /// <returns>physical page list, null if the page count cannot be got</returns>
        public List<PhysicalPage> CreatePhysicalPageList_Ralvirix(PrintTicket jobPrintTicket, List<PrintTicket> pagePrintTickets, List<int> exclusionPageIndices)
        {
            // Stays null when no page tickets are given, so every page then takes the poster
            // setting from the job ticket.
            List<WholePrintTicket> pageWholePrintTickets = null;

            if (null != pagePrintTickets)
            {
                pageWholePrintTickets = new List<WholePrintTicket>();
                foreach (PrintTicket pagePrintTicket in pagePrintTickets)
                {
                    // A null ticket is still added so that index pageNumber - 1 keeps pointing at
                    // its own logical page.
                    pageWholePrintTickets.Add(null == pagePrintTicket ? null : new WholePrintTicket(pagePrintTicket.GetXmlStream()));
                }
            }

            try
            {
                using (WholePrintTicket jobWholePrintTicket = new WholePrintTicket(jobPrintTicket.GetXmlStream()))
                {
                    return CreatePhysicalPageList_Ralvirix(jobWholePrintTicket, pageWholePrintTickets, exclusionPageIndices);
                }
            }
            finally
            {
                // Every page ticket wrapper made above is disposed here, whether the inner call
                // returns or throws.
                if (null != pageWholePrintTickets)
                {
                    foreach (WholePrintTicket pageWholePrintTicket in pageWholePrintTickets)
                    {
                        if (null != pageWholePrintTicket)
                        {
                            pageWholePrintTicket.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the physical page list for a Ralvirix printer.
        /// Copies, N-up and booklet are read from the job ticket; the poster setting (a page feature)
        /// is read from the page ticket when it sets one, else from the job ticket.
        /// In booklet mode each logical page is one entry (the caller divides by 4 per sheet).
        /// </summary>
        /// <param name="jobWholePrintTicket">print ticket of the whole job</param>
        /// <param name="pageWholePrintTickets">print ticket of each logical page (the list and its items may be null)</param>
        /// <param name="exclusionPageIndices">excluded page index list (1 based)</param>
        /// <returns>physical page list, null if the page count cannot be got</returns>
        public List<PhysicalPage> CreatePhysicalPageList_Ralvirix(WholePrintTicket jobWholePrintTicket, List<WholePrintTicket> pageWholePrintTickets, List<int> exclusionPageIndices)
        {
            // Null means neither TotalPage nor the xps file gave a page count; it is passed on
            // rather than guessing one.
            List<int> pageNumbers = GetPrintPageNumbers(exclusionPageIndices);
            if (null == pageNumbers)
            {
                return null;
            }

            int copies = GetCount(jobWholePrintTicket.CopyCount);
            int pagesPerSheet = 1;
            // With booklet on, N-up is ignored and pagesPerSheet stays 1, so each logical page
            // becomes its own entry.
            if (!IsBookletOn(jobWholePrintTicket.JobBooklet.Booklet))
            {
                pagesPerSheet = GetCount(jobWholePrintTicket.JobNUpAllDocumentsContiguously.PagesPerSheet);
            }

            // Example: job poster 4, page 3 ticket poster unset, page 5 ticket poster 1: page 3
            // gets 4 sheets, page 5 gets 1.
            int? jobPoster = jobWholePrintTicket.PagePoster;
            List<int> sheetsPerPage = new List<int>();
            foreach (int pageNumber in pageNumbers)
            {
                int? poster = jobPoster;
                // Page numbers are 1 based. Pages past the end of the ticket list, or with a null
                // ticket, keep the job setting.
                if (null != pageWholePrintTickets && pageNumber <= pageWholePrintTickets.Count && null != pageWholePrintTickets[pageNumber - 1])
                {
                    int? pagePoster = pageWholePrintTickets[pageNumber - 1].PagePoster;
                    if (pagePoster.HasValue)
                    {
                        poster = pagePoster;
                    }
                }

                // GetCount turns an unset or below-1 poster value into 1 sheet, which Expand
                // treats as no poster.
                sheetsPerPage.Add(GetCount(poster));
            }

            return Expand(pageNumbers, sheetsPerPage, pagesPerSheet, copies);
        }

        /// <summary>
        /// Creates the physical page list for a printer without Ralvirix features.
        /// Copies and N-up are read from the job ticket.
        /// </summary>
        /// <param name="jobPrintTicket">print ticket of the whole job</param>
        /// <param name="pagePrintTickets">print ticket of each logical page; not read, as copies and N-up are job features</param>
        /// <param name="exclusionPageIndices">excluded page index list (1 based)</param>
        /// <returns>physical page list, null if the page count cannot be got</returns>
        public List<PhysicalPage> CreatePhysicalPageList_Other(PrintTicket jobPrintTicket, List<PrintTicket> pagePrintTickets, List<int> exclusionPageIndices)
        {
            List<int> pageNumbers = GetPrintPageNumbers(exclusionPageIndices);
            if (null == pageNumbers)
            {
                return null;
            }

            // A null sheetsPerPage makes Expand treat every page as a normal page.
            return Expand(pageNumbers, null, GetCount(jobPrintTicket.PagesPerSheet), GetCount(jobPrintTicket.CopyCount));
        }

        /// <summary>
        /// Expands the logical pages into physical page sides.
        /// Each copy repeats all pages. A poster page takes its own sides, one per sheet of the poster;
        /// the other pages are put pagesPerSheet to a side, in order.
        /// </summary>
        /// <param name="pageNumbers">logical page numbers to print (1 based)</param>
        /// <param name="sheetsPerPage">poster sheets of each page in pageNumbers (null: no poster)</param>
        /// <param name="pagesPerSheet">logical pages per side</param>
        /// <param name="copies">copy count</param>
        /// <returns>physical page list</returns>
        private List<PhysicalPage> Expand(List<int> pageNumbers, List<int> sheetsPerPage, int pagesPerSheet, int copies)
        {
            List<PhysicalPage> physicalPages = new List<PhysicalPage>();

            // Copies are collated: each copy runs through all pages before the next one starts. A
            // partly filled side is never carried into the next copy.
            for (int copy = 1; copy <= copies; copy++)
            {
                List<int> sidePages = new List<int>();
                for (int i = 0; i < pageNumbers.Count; i++)
                {
                    int sheets = (null == sheetsPerPage) ? 1 : sheetsPerPage[i];
                    // Example: pages 1 to 3, pagesPerSheet 2, page 2 a 3-sheet poster. The sides
                    // are [1], [2] three times, then [3]. The pending side is closed first so page
                    // 1 is not printed after the poster.
                    if (sheets > 1)
                    {
                        if (0 < sidePages.Count)
                        {
                            physicalPages.Add(new PhysicalPage(sidePages, copy));
                            // A new list is needed because the PhysicalPage just added keeps the
                            // old one.
                            sidePages = new List<int>();
                        }

                        for (int sheet = 0; sheet < sheets; sheet++)
                        {
                            physicalPages.Add(new PhysicalPage(new List<int>() { pageNumbers[i] }, copy));
                        }
                    }
                    else
                    {
                        sidePages.Add(pageNumbers[i]);
                        // pagesPerSheet is at least 1 from GetCount, so this equality is always
                        // reached. With 1, every page closes its own side.
                        if (sidePages.Count == pagesPerSheet)
                        {
                            physicalPages.Add(new PhysicalPage(sidePages, copy));
                            sidePages = new List<int>();
                        }
                    }
                }

                // Leftover pages fill a last, partly used side. For example, 5 pages at 2 per side
                // give [1,2], [3,4], [5].
                if (0 < sidePages.Count)
                {
                    physicalPages.Add(new PhysicalPage(sidePages, copy));
                }
            }

            Logger.Debug(string.Format("Printer: {0}, pages: {1}, copies: {2}, pages per sheet: {3}, physical pages: {4}",
                _printerName, pageNumbers.Count, copies, pagesPerSheet, physicalPages.Count));

            return physicalPages;
        }

        /// <summary>
        /// Returns the logical page numbers to print: 1 to the total page count, without the excluded ones.
        /// </summary>
        /// <param name="exclusionPageIndices">excluded page index list (1 based)</param>
        /// <returns>page numbers (1 based), null if the page count cannot be got</returns>
        private List<int> GetPrintPageNumbers(List<int> exclusionPageIndices)
        {
            // A set TotalPage takes precedence; the xps file is read only when it is unset.
            int? totalPage = TotalPage;
            if (!totalPage.HasValue)
            {
                totalPage = GetPageCountFromXps();
                if (!totalPage.HasValue)
                {
                    return null;
                }
            }

            List<int> pageNumbers = new List<int>();
            for (int pageNumber = 1; pageNumber <= totalPage.Value; pageNumber++)
            {
                // A null exclusion list prints all pages. Exclusions outside 1 to total have no
                // effect. Excluding every page gives an empty list, not null, so Expand returns no
                // sides.
                if (null == exclusionPageIndices || !exclusionPageIndices.Contains(pageNumber))
                {
                    pageNumbers.Add(pageNumber);
                }
            }

            return pageNumbers;
        }

        /// <summary>
        /// Counts the pages of the xps file.
        /// </summary>
        /// <returns>page count, null if the xps file cannot be read</returns>
        private int? GetPageCountFromXps()
        {
            try
            {
                // Only XpsDataException becomes null; any other exception goes up to the caller.
                return XpsData.GetTotalPageCount(_xpsFile);
            }
            catch (XpsDataException)
            {
                Logger.Error("Cannot access document file. " + _xpsFile);
                return null;
            }
        }

        /// <summary>
        /// Returns the value as a count: 1 when it is not set or less than 1.
        /// </summary>
        /// <param name="value">value of the setting</param>
        /// <returns>count</returns>
        private static int GetCount(int? value)
        {
            // For example, copies 0 or -2 both count as 1.
            if (!value.HasValue || value.Value < 1)
            {
                return 1;
            }

            return value.Value;
        }

        /// <summary>
        /// Return true if booklet is on
        /// </summary>
        /// <param name="booklet">the value of booklet</param>
        /// <returns>true if booklet is on</returns>
        private static bool IsBookletOn(JobBooklet? booklet)
        {
            // A null booklet value, or any other value, counts as off.
            return booklet == JobBooklet.Booklet || booklet == JobBooklet.MiniBook;
        }
    }
}
