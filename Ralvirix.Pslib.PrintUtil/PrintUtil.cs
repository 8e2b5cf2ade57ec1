using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Printing;
using System.IO;
using System.Printing;
using System.Runtime.InteropServices;
using Ralvirix.Pslib.Ptpc;
using Ralvirix.Pslib.Ptpc.RalvirixFeature;
using Ralvirix.Pslib.Util;

namespace Ralvirix.Pslib.PrintUtil
{
    /// <summary>
    /// It is an utility class of printing.
    /// </summary>
    public class PrintUtil
    {
        /// <summary>
        /// Sequential layout so PtrToStructure reads the native block in field order: an int first,
        /// then a pointer to the string data.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private struct Result
        {
            internal int result;
            internal IntPtr pData;
        }

        /// <summary>
        /// Matched against each printer's driver name, so printers using this driver are left out
        /// of GetAvailablePrinters.
        /// </summary>
        internal static string RALVIRIX_XPS_WRITER = "RALVIRIX XPS Writer UX"; 

        /// <summary>
        /// Counts the number of copies of a XPS file.
        /// </summary>
        /// <param name="xpsFile">xps file</param>
        /// <param name="printerName">printer name</param>
        /// <param name="printTicket">print ticket</param>
        /// <returns>count of copy</returns>
        public static int GetQuantity(string xpsFile, string printerName, PrintTicket printTicket)
        {
            int count = 0; 

            // Picks which page-list builder interprets the ticket; the same ticket goes to either
            // path unchanged.
            bool isRalvirixPrinter = Ralvirix.Pslib.Ptpc.RalvirixFeature.WholePrintCapabilities.IsSupportRalvirixFeaturePTPC(printerName);
            List<PhysicalPage> physicalPageList = null;

            PhysicalPageCreator creator = new PhysicalPageCreator(printerName, xpsFile);
            
            if (isRalvirixPrinter)
            {
                // The cast names the per-page list type, so the PrintTicket overload is chosen
                // rather than the WholePrintTicket one.
                physicalPageList = creator.CreatePhysicalPageList_Ralvirix(printTicket, (List<PrintTicket>)null, null);
            }
            else
            {
                physicalPageList = creator.CreatePhysicalPageList_Other(printTicket, null, null);
            }

            // A null page list counts as zero copies rather than throwing.
            if (null != physicalPageList)
            {
                count = physicalPageList.Count;
            }

            return count;
        }

        /// <summary>
        /// Counts the number of copies of a XPS file in case of Ralvirix printer.
        /// </summary>
        /// <param name="xpsFile">xps file</param>
        /// <param name="printerName">printer name</param>
        /// <param name="jobWholePrintTicket">Print Ticket of Whole job</param>
        /// <param name="pageWholePrintTickets">Print ticket list of each page</param>
        /// <param name="exclusionPageIndices">excluded page index list(1 based)</param>
        /// <returns>count of copy</returns>
        public static int GetQuantityForRalvirixPT(string xpsFile,
                                                string printerName,
                                                Ralvirix.Pslib.Ptpc.RalvirixFeature.WholePrintTicket jobWholePrintTicket,
                                                List<WholePrintTicket> pageWholePrintTickets = null,
                                                List<int> exclusionPageIndices = null)
        {
            int count = 0;

            PhysicalPageCreator creator = new PhysicalPageCreator(printerName, xpsFile);
            List<PhysicalPage> physicalPageList = creator.CreatePhysicalPageList_Ralvirix(jobWholePrintTicket, pageWholePrintTickets, exclusionPageIndices);

            if (null != physicalPageList)
            {
                // jobWholePrintTicket.JobBooklet must not be null here. Only Booklet and MiniBook
                // values count as booklet on.
                var booklet = jobWholePrintTicket.JobBooklet.Booklet;

                if (booklet.HasValue && IsBookletOn((JobBooklet)booklet))
                {
                    // Pages are rounded up to whole sheets of four, then two are counted per
                    // sheet. For example, 9 pages give (9 + 3) / 4 = 3 sheets, so the count is 6.
                    count = (physicalPageList.Count + 3) / 4;
                    count *= 2;
                }
                else
                {
                    count = physicalPageList.Count;
                }
            }

            return count;
        }

        /// <summary>
        /// Computes the total number of paper that is used for the print job.
        /// </summary>
        /// <param name="xpsFile">xps file</param>
        /// <param name="printerName">printer name</param>
        /// <param name="jobWholePrintTicket">Print Ticket of Whole job</param>
        /// <param name="pageWholePrintTickets">Print ticket list of each page</param>
        /// <param name="exclusionPageIndices">excluded page index list(1 based)</param>
        /// <param name="totalPage">Total page count. If null, it will be got by xps file. </param>
        /// <returns>The total number of paper that is used for the print job.</returns>
        public static int GetTotalPaperCountForRalvirixPT(string xpsFile,
                                                       string printerName,
                                                       Ralvirix.Pslib.Ptpc.RalvirixFeature.WholePrintTicket jobWholePrintTicket,
                                                       List<WholePrintTicket> pageWholePrintTickets = null,
                                                       List<int> exclusionPageIndices = null,
                                                       int? totalPage = null)
        {
            int count = 0;

            PhysicalPageCreator creator = new PhysicalPageCreator(printerName, xpsFile);

            // Only an explicit total replaces the creator's own page count; with null the creator
            // works it out from the XPS file.
            if (totalPage.HasValue)
            {
                creator.TotalPage = totalPage;
            }

            List<PhysicalPage> physicalPageList = creator.CreatePhysicalPageList_Ralvirix(jobWholePrintTicket, pageWholePrintTickets, exclusionPageIndices);

            if (null != physicalPageList)
            {
                var duplex = jobWholePrintTicket.JobDuplexAllDocumentsDirection;
                var booklet = jobWholePrintTicket.JobBooklet.Booklet;

                // Booklet is tested before duplex, so it wins when both are set. Four pages go on
                // one sheet: 9 pages give (9 + 3) / 4 = 3 sheets.
                if (booklet.HasValue && IsBookletOn((JobBooklet)booklet))
                {
                    count = (physicalPageList.Count + 3) / 4;
                }
                else if (duplex.HasValue && IsDuplexOn((JobDuplexAllDocumentsDirection)duplex))
                {
                    // Two pages go on one sheet, rounded up: 9 pages give (9 + 1) / 2 = 5 sheets.
                    count = (physicalPageList.Count + 1) / 2;
                }
                else
                {
                    count = physicalPageList.Count;
                }
            }
            
            return count;
        }

        /// <summary>
        /// Return true if duplex is on
        /// </summary>
        /// <param name="duplex">the value of duplex</param>
        /// <returns>true if duplex is on</returns>
        private static bool IsDuplexOn(JobDuplexAllDocumentsDirection duplex)
        {
            // Only these four directions mean duplex. Any other value counts as one-sided.
            if (duplex != JobDuplexAllDocumentsDirection.LongEdgeLeftOrTop &&
                duplex != JobDuplexAllDocumentsDirection.LongEdgeRightOrTop && 
                duplex != JobDuplexAllDocumentsDirection.ShortEdgeTopOrLeft && 
                duplex != JobDuplexAllDocumentsDirection.ShortEdgeTopOrRight)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Return true if booklet is on
        /// </summary>
        /// <param name="booklet">the value of booklet</param>
        /// <returns>true if booklet is on</returns>
        private static bool IsBookletOn(JobBooklet booklet)
        {
            // Any JobBooklet value other than Booklet or MiniBook counts as off.
            if (booklet != JobBooklet.Booklet && booklet != JobBooklet.MiniBook)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Return true if poster is on
        /// </summary>
        /// <param name="poster">the value of poster</param>
        /// <returns>true if poster is on</returns>
        private static bool IsPosterOn(int poster)
        {
            // Values below 2, including 0 and negatives, count as no poster.
            if (poster < 2)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Counts the number of copies of a XPS file in case of Non-Ralvirix printer.
        /// </summary>
        /// <param name="xpsFile">xps file</param>
        /// <param name="printerName">printer name</param>
        /// <param name="jobPrintTicket">Print ticket of Whole job</param>
        /// <param name="pagePrintTickets">print ticket list of each page</param>
        /// <param name="exclusionPageIndices">excluded page index list(1 based)</param>
        /// <returns>count of copy</returns>
        public static int GetQuantityForOtherPT(string xpsFile,
                                                string printerName,
                                                PrintTicket jobPrintTicket,
                                                List<PrintTicket> pagePrintTickets = null,
                                                List<int> exclusionPageIndices = null)
        {
            int count = 0;

            PhysicalPageCreator creator = new PhysicalPageCreator(printerName, xpsFile);
            List<PhysicalPage> physicalPageList = creator.CreatePhysicalPageList_Other(jobPrintTicket, pagePrintTickets, exclusionPageIndices);

            if (null != physicalPageList)
            {
                count = physicalPageList.Count;
            }

            return count;
        }

        /// <summary>
        /// Returns the list of all available printers.
        /// </summary>
        /// <returns>list of all available printers</returns>
        public static List<string> GetAvailablePrinters()
        {
            List<string> result = new List<string>();

            try
            {
                // The catch wraps the whole loop, so a Win32Exception part way through returns the
                // printers gathered so far.
                foreach (string printerName in PrinterSettings.InstalledPrinters)
                {
                    string driverName = PrintSpoolerAPIAccessor.GetDriverName(printerName);
                    // Skips printers using the XPS writer driver and printers whose driver name
                    // comes back null or empty.
                    if (driverName == RALVIRIX_XPS_WRITER || string.IsNullOrEmpty(driverName))
                    {
                        continue;
                    }

                    result.Add(printerName);
                }
            }
            catch (Win32Exception e)
            {
                Logger.Error(string.Format("Unable to get printer list. {0}", e.Message));
            }

            return result;
        }

        /// <summary>
        /// The returned pointer addresses a Result block and must be given back through
        /// ReleaseHandle.
        /// </summary>
        [DllImport("SlnxSpoolerUtil.dll", EntryPoint = "GetPrintersExcludeSpmPort")]
        private static extern IntPtr GetPrintersExcludeSpmPort();

        [DllImport("SlnxSpoolerUtil.dll", EntryPoint = "ReleaseHandle")]
        private static extern void ReleaseHandle(IntPtr handle);

        /// <summary>
        /// Returns available printer list excluding SPM port
        /// </summary>
        /// <returns>list of available printer</returns>
        public static List<string> GetPrinterListExcludeSpmPort()
        {
            IntPtr handle = IntPtr.Zero;
            List<string> printers = new List<string>();

            try
            {
                handle = GetPrintersExcludeSpmPort();
                // The handle is read as a Result; pData points to a UTF-16 comma-separated list of
                // printer names.
                Result ret = (Result)Marshal.PtrToStructure(handle, typeof(Result));

                string data = Marshal.PtrToStringUni(ret.pData);
                // An empty string still splits into one empty entry. A null pData gives a null
                // string, and the resulting exception is caught below.
                string[] printerArray = data.Split(',');

                foreach (string printer in printerArray)
                {
                    printers.Add(printer);
                }

                return printers;
            }
            catch (Exception e)
            {
                // Any failure is logged, and the list built so far is returned instead of
                // throwing.
                Logger.Error(e.ToString());
                return printers;
            }
            finally
            {
                // Runs on success and on failure, so the native block is always released once a
                // non-zero handle was obtained.
                if (IntPtr.Zero != handle)
                {
                    ReleaseHandle(handle);
                    handle = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// MergeAndValidate
        /// </summary>
        /// <param name="printerName">printer name</param>
        /// <param name="pt">PrintTicket</param>
        /// <returns>PrintTicket</returns>
        public static PrintTicket MergeAndValidate(string printerName, PrintTicket pt)
        {
            PrintQueue pQueue = CreatePrintQueue(printerName);
            // pt is merged as the delta over the queue's user ticket, so its settings override the
            // user defaults where both set a feature.
            ValidationResult resultPT = pQueue.MergeAndValidatePrintTicket(
                pQueue.UserPrintTicket, pt);
            
            // The conflict status is only logged; the validated ticket is returned whatever the
            // status.
            Logger.Debug(string.Format("MergeAndValidatePrintTicket Printer: {0}, ConflictStatus: {1}", printerName, resultPT.ConflictStatus));

            PrintTicket printTicket = resultPT.ValidatedPrintTicket;
            return printTicket;
        }

        /// <summary>
        /// MergeAndValidate
        /// </summary>
        /// <param name="printerName">printer name</param>
        /// <param name="xmlStream">xmlStream retrieving the PrintTicket</param>
        /// <returns>PrintTicket</returns>
        public static PrintTicket MergeAndValidate(string printerName, Stream xmlStream)
        {
            // The stream is read by the PrintTicket constructor and must hold PrintTicket XML.
            return MergeAndValidate(printerName, new PrintTicket(xmlStream));
        }

        /// <summary>
        /// Create Print Queue by specfied printer name.
        /// </summary>
        /// <param name="printerName">printer name</param>
        /// <returns>Print queue</returns>
        private static PrintQueue CreatePrintQueue(string printerName)
        {
            string printServerName = null;
            string pName = null;
            SplitPrinterName(printerName, ref printServerName, ref pName);
            
            PrintQueue pQueue;
            // No server part means the local print server is used.
            if (!string.IsNullOrEmpty(printServerName))
            {
                pQueue = new PrintQueue(new PrintServer(printServerName), pName);
            }
            else
            {
                pQueue = new PrintQueue(new PrintServer(), pName);
            }

            return pQueue;
        }

        /// <summary>
        /// Splits the full printer name into the print server name and the printer name.
        /// Printer name can have the following formats:
        /// MyPrinter
        /// \\PrinterServer\MySharedPrinter
        /// </summary>
        /// <param name="fullPrinterName">full printer name</param>
        /// <param name="printServerName">print server name</param>
        /// <param name="printerName">printer name</param>
        private static void SplitPrinterName(string fullPrinterName, ref string printServerName, ref string printerName)
        {
            // The last backslash separates server from printer. For example,
            // "\\PrinterServer\MySharedPrinter" gives server "\\PrinterServer" and printer
            // "MySharedPrinter". A name without a backslash is treated as a local printer.
            int i = fullPrinterName.LastIndexOf("\\");
            if (-1 != i)
            {
                printServerName = fullPrinterName.Substring(0, i);
                printerName = fullPrinterName.Substring(i + 1, fullPrinterName.Length - i - 1);
            }
            else
            {
                printServerName = null;
                printerName = fullPrinterName;
            }
        }
    }
}
