using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Documents.Serialization;
using System.Windows.Media;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;
using Ralvirix.Pslib.Data.HeaderFooter;
using Ralvirix.Pslib.Util;

namespace Ralvirix.Pslib.Data.RollUpDocument
{
    /// <summary>
    /// Bind-job document.
    /// Collects pages of one or more spooled XPS files, each page with its own PrintTicket, into documents,
    /// keeps their order and deletions, gives a page's size and brush for previews,
    /// saves the result as an XPS file and prints it with the per-page PrintTickets and the header and footer.
    /// The pages are read through the pack URIs of their XPS packages:
    /// the XPS files must stay open (XpsDocument) while this object is used.
    /// </summary>
    public class RollUpDocument : IDisposable
    {
        /// <summary>
        /// Documents; each holds its pages in their current order.
        /// </summary>
        private List<List<RollUpFixedPageItem>> _documents = new List<List<RollUpFixedPageItem>>();

        /// <summary>
        /// Number of pages ever added to each document (next OriginalIndex).
        /// </summary>
        private List<int> _addedPageCounts = new List<int>();

        /// <summary>
        /// Lock for the document lists (pages are added on another thread than the one that shows them).
        /// </summary>
        private readonly object _lock = new object();

        private bool _disposed;

        /// <summary>
        /// Creates an empty RollUpDocument.
        /// </summary>
        public RollUpDocument()
        {
            // Set only here, so it is never null.
            HeaderFooterProperties = new HeaderFooterProperties();
        }

        /// <summary>
        /// Header and footer settings of the bind job.
        /// </summary>
        public HeaderFooterProperties HeaderFooterProperties { get; private set; }

        /// <summary>
        /// Printer to print on (a local printer name or \\server\printer).
        /// </summary>
        public string PrinterName { get; set; }

        /// <summary>
        /// Job PrintTicket; written as the FixedDocumentSequence PrintTicket.
        /// </summary>
        public PrintTicket PrintTicket { get; set; }

        /// <summary>
        /// Path of the XPS file Save writes.
        /// </summary>
        public Uri Uri { get; set; }

        /// <summary>
        /// PrintTickets of all pages of all documents, in page order.
        /// </summary>
        public List<PrintTicket> PagePTList
        {
            get
            {
                // A new list on every call, so callers get the page tickets as they are now and
                // cannot change the document.
                lock (_lock)
                {
                    List<PrintTicket> pagePTList = new List<PrintTicket>();
                    foreach (List<RollUpFixedPageItem> pages in _documents)
                    {
                        foreach (RollUpFixedPageItem page in pages)
                        {
                            pagePTList.Add(page.PrintTicket);
                        }
                    }
                    return pagePTList;
                }
            }
        }

        /// <summary>
        /// Number of documents.
        /// </summary>
        public int DocumentCount
        {
            get
            {
                lock (_lock)
                {
                    return _documents.Count;
                }
            }
        }

        /// <summary>
        /// Adds an empty document.
        /// </summary>
        /// <returns>index of the new document</returns>
        public int AddDocument()
        {
            lock (_lock)
            {
                _documents.Add(new List<RollUpFixedPageItem>());
                // Kept index for index with _documents, so documentIndex picks the page count of
                // the same document.
                _addedPageCounts.Add(0);
                Logger.Debug(string.Format("RollUpDocument.AddDocument():documentIndex={0}", _documents.Count - 1));
                return _documents.Count - 1;
            }
        }

        /// <summary>
        /// Adds a page of a spooled XPS file at the end of a document.
        /// </summary>
        /// <param name="documentIndex">(I)index of the document to add the page to</param>
        /// <param name="source">(I)Source of the PageContent of the page</param>
        /// <param name="baseUri">(I)BaseUri of the PageContent of the page</param>
        /// <param name="fileName">(I)XPS file the page comes from</param>
        /// <param name="fixedDocumentIndex">(I)index of the FixedDocument of the page in that XPS file</param>
        /// <param name="fixedPageIndex">(I)index of the page in that FixedDocument</param>
        /// <param name="printTicket">(I)PrintTicket of the page</param>
        public void AddPage(int documentIndex, Uri source, Uri baseUri, string fileName, int fixedDocumentIndex, int fixedPageIndex, PrintTicket printTicket)
        {
            lock (_lock)
            {
                List<RollUpFixedPageItem> pages = _documents[documentIndex];
                // OriginalIndex comes from a count that deletions never lower, so it is never
                // reused. Add 3 pages, delete one, and add another: the new page gets
                // OriginalIndex 3 and NewIndex 2.
                RollUpFixedPageItem item = new RollUpFixedPageItem(_addedPageCounts[documentIndex], source, baseUri, fileName, fixedDocumentIndex, fixedPageIndex, printTicket);
                item.NewIndex = pages.Count;
                pages.Add(item);
                _addedPageCounts[documentIndex]++;
                Logger.Debug(string.Format("RollUpDocument.AddPage():documentIndex={0}, originalIndex={1}, page={2}", documentIndex, item.OriginalIndex, item.Description));
            }
        }

        /// <summary>
        /// Number of pages of a document.
        /// </summary>
        /// <param name="documentIndex">(I)index of the document</param>
        /// <returns>number of pages</returns>
        public int GetPageCount(int documentIndex)
        {
            lock (_lock)
            {
                return _documents[documentIndex].Count;
            }
        }

        /// <summary>
        /// Gets a page of a document.
        /// </summary>
        /// <param name="documentIndex">(I)index of the document</param>
        /// <param name="pageIndex">(I)index of the page in the current page order</param>
        /// <returns>the page</returns>
        public RollUpFixedPageItem GetRollUpFixedPageItem(int documentIndex, int pageIndex)
        {
            lock (_lock)
            {
                // The item itself is returned. A NewIndex set on it later is changed outside the
                // lock and takes effect at UpdatePageIndex.
                return _documents[documentIndex][pageIndex];
            }
        }

        /// <summary>
        /// Applies the NewIndex of the pages of a document:
        /// pages with a negative NewIndex are deleted, the others are ordered by NewIndex.
        /// Afterwards NewIndex of every page is its position.
        /// </summary>
        /// <param name="documentIndex">(I)index of the document</param>
        public void UpdatePageIndex(int documentIndex)
        {
            lock (_lock)
            {
                // Pages with a negative NewIndex are dropped. OrderBy is stable, so pages with the
                // same NewIndex keep their current order. With NewIndex {2, -1, 0} the result is
                // [third, first], renumbered 0 and 1.
                List<RollUpFixedPageItem> pages = _documents[documentIndex]
                    .Where(page => page.NewIndex >= 0)
                    .OrderBy(page => page.NewIndex)
                    .ToList();
                Logger.Debug(string.Format("RollUpDocument.UpdatePageIndex():documentIndex={0}, pages {1} -> {2}", documentIndex, _documents[documentIndex].Count, pages.Count));
                // The list is replaced rather than changed in place. A copy taken by Write earlier
                // keeps the old order.
                _documents[documentIndex] = pages;
                SetNewIndexToPosition(pages);
            }
        }

        /// <summary>
        /// Sets NewIndex of every page of a document back to its current position (undoes unapplied moves and deletions).
        /// </summary>
        /// <param name="documentIndex">(I)index of the document</param>
        public void ResetNewPageIndex(int documentIndex)
        {
            lock (_lock)
            {
                SetNewIndexToPosition(_documents[documentIndex]);
            }
        }

        /// <summary>
        /// Gets the size of a page.
        /// </summary>
        /// <param name="documentIndex">(I)index of the document</param>
        /// <param name="pageIndex">(I)index of the page in the current page order</param>
        /// <returns>width and height of the page (1/96 inch); null when the page has no size</returns>
        public Size? GetSize(int documentIndex, int pageIndex)
        {
            RollUpFixedPageItem item = GetRollUpFixedPageItem(documentIndex, pageIndex);
            // The size is kept on the item after the first load. A page with no size is loaded
            // again on every call.
            if (!item.Size.HasValue)
            {
                LoadFixedPage(item);
            }
            return item.Size;
        }

        /// <summary>
        /// Gets a brush that paints a page, for thumbnails and previews.
        /// </summary>
        /// <param name="documentIndex">(I)index of the document</param>
        /// <param name="pageIndex">(I)index of the page in the current page order</param>
        /// <returns>brush of the page; null when the page has no size</returns>
        public Brush GetBrush(int documentIndex, int pageIndex)
        {
            RollUpFixedPageItem item = GetRollUpFixedPageItem(documentIndex, pageIndex);
            // Every call makes a new PageContent and a new FixedPage, which belongs to the calling
            // thread. The brush shares no visual with earlier previews.
            FixedPage fixedPage = LoadFixedPage(item);
            if (!item.Size.HasValue)
            {
                return null;
            }

            Size size = item.Size.Value;
            // The page is laid out here so that the VisualBrush has arranged content to paint.
            fixedPage.Measure(size);
            fixedPage.Arrange(new Rect(size));
            fixedPage.UpdateLayout();

            VisualBrush brush = new VisualBrush(fixedPage);
            // The viewbox is the whole page in page units, and Uniform keeps its aspect ratio
            // inside the target area.
            brush.Viewbox = new Rect(size);
            brush.ViewboxUnits = BrushMappingMode.Absolute;
            brush.Stretch = Stretch.Uniform;
            return brush;
        }

        /// <summary>
        /// Saves the documents as an XPS file at Uri, with PrintTicket as job PrintTicket,
        /// the PrintTicket of each page and the header and footer.
        /// </summary>
        public void Save()
        {
            string path = Uri.LocalPath;
            Logger.Debug(string.Format("RollUpDocument.Save():{0}", path));

            // Removing the old file first makes the package start empty instead of opening the
            // existing one and writing into it.
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            // The package is written out when the XpsDocument is disposed, so the file is complete
            // only after this block ends.
            using (XpsDocument xpsDocument = new XpsDocument(path, FileAccess.ReadWrite))
            {
                XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(xpsDocument);
                Write(writer, null);
            }
        }

        /// <summary>
        /// Prints the documents on PrinterName, with PrintTicket as job PrintTicket,
        /// the PrintTicket of each page merged onto it and the header and footer.
        /// </summary>
        /// <param name="jobName">(I)name of the print job</param>
        public void Print(string jobName)
        {
            Logger.Debug(string.Format("RollUpDocument.Print():printer={0}, job={1}", PrinterName, jobName));

            string printServerName;
            string printerName;
            SplitPrinterName(PrinterName, out printServerName, out printerName);

            // No server name means the local print server.
            using (PrintServer printServer = string.IsNullOrEmpty(printServerName) ? new PrintServer() : new PrintServer(printServerName))
            using (PrintQueue printQueue = new PrintQueue(printServer, printerName))
            {
                // This is the job name shown in the print queue.
                printQueue.CurrentJobSettings.Description = jobName;
                XpsDocumentWriter writer = PrintQueue.CreateXpsDocumentWriter(printQueue);
                Write(writer, printQueue);
            }
        }

        /// <summary>
        /// Releases the pages.
        /// </summary>
        public void Dispose()
        {
            // A second call does nothing. After Dispose every index is out of range, but the XPS
            // files that the pages point into are not closed here.
            if (_disposed)
            {
                return;
            }
            _disposed = true;

            lock (_lock)
            {
                foreach (List<RollUpFixedPageItem> pages in _documents)
                {
                    pages.Clear();
                }
                _documents.Clear();
                _addedPageCounts.Clear();
            }
            Logger.Debug("RollUpDocument.Dispose()");
        }

        /// <summary>
        /// Sets NewIndex of each page to its position.
        /// </summary>
        /// <param name="pages">(I/O)pages of a document</param>
        private static void SetNewIndexToPosition(List<RollUpFixedPageItem> pages)
        {
            for (int i = 0; i < pages.Count; i++)
            {
                pages[i].NewIndex = i;
            }
        }

        /// <summary>
        /// Loads a page from its XPS package and remembers its size.
        /// </summary>
        /// <param name="item">(I)page</param>
        /// <returns>the FixedPage, owned by the calling thread</returns>
        private static FixedPage LoadFixedPage(RollUpFixedPageItem item)
        {
            FixedPage fixedPage = item.CreatePageContent().GetPageRoot(false);
            double width = fixedPage.Width;
            double height = fixedPage.Height;
            // Width and Height are NaN when the page sets none. NaN fails "> 0", so such a page,
            // like a zero or infinite one, gets no Size.
            if (width > 0 && height > 0 && !double.IsInfinity(width) && !double.IsInfinity(height))
            {
                item.Size = new Size(width, height);
            }
            else
            {
                Logger.Error(string.Format("RollUpDocument:page has no size. {0}", item.Description));
            }
            return fixedPage;
        }

        /// <summary>
        /// Writes the documents that have pages as one FixedDocumentSequence:
        /// PrintTicket for the sequence, the PrintTicket of each page for its page,
        /// the header and footer drawn on the pages when enabled (counted over all documents, as the preview counts).
        /// </summary>
        /// <param name="writer">(I)writer to an XPS file or a print queue</param>
        /// <param name="printQueue">(I)print queue the writer prints on, to merge the page PrintTickets onto the job PrintTicket; null when saving to a file</param>
        private void Write(XpsDocumentWriter writer, PrintQueue printQueue)
        {
            List<List<RollUpFixedPageItem>> documents;
            lock (_lock)
            {
                // Copies the non-empty documents under the lock so that Write runs without holding
                // it while pages are added on another thread. The document and page Sequence
                // numbers in the event count this copy, not _documents: with documents of 2, 0 and
                // 3 pages, the third one is written as document 2.
                documents = _documents.Where(pages => pages.Count > 0).Select(pages => new List<RollUpFixedPageItem>(pages)).ToList();
            }

            int totalPageNum = documents.Sum(pages => pages.Count);
            int pageNum = 0;
            // A PageContent holds its loaded page weakly: the pages drawn on are kept until they are written.
            List<FixedPage> headerFooterPages = new List<FixedPage>();
            FixedDocumentSequence fixedDocumentSequence = new FixedDocumentSequence();
            foreach (List<RollUpFixedPageItem> pages in documents)
            {
                FixedDocument fixedDocument = new FixedDocument();
                foreach (RollUpFixedPageItem page in pages)
                {
                    PageContent pageContent = page.CreatePageContent();
                    // Counted before the header and footer are drawn, so the first page is 1, and
                    // numbering runs on across documents instead of restarting.
                    pageNum++;
                    if (HeaderFooterProperties.IsEnable)
                    {
                        // A page outside the page number range adds null here, which only keeps
                        // nothing alive.
                        headerFooterPages.Add(AppendHeaderFooter(pageContent, pageNum, totalPageNum));
                    }
                    fixedDocument.Pages.Add(pageContent);
                }
                DocumentReference documentReference = new DocumentReference();
                documentReference.SetDocument(fixedDocument);
                fixedDocumentSequence.References.Add(documentReference);
            }
            Logger.Debug(string.Format("RollUpDocument.Write():documents={0}, pages={1}", documents.Count, documents.Sum(pages => pages.Count)));

            // Read once, so the job ticket written for the sequence and the one merged for the
            // pages are the same object even if PrintTicket is set during Write.
            PrintTicket jobPrintTicket = PrintTicket;
            int documentIndex = 0;
            // The serializer raises the FixedDocument level before that document's pages, so
            // documentIndex is already set when its page tickets are asked for.
            writer.WritingPrintTicketRequired += delegate(object sender, WritingPrintTicketRequiredEventArgs e)
            {
                if (e.CurrentPrintTicketLevel == PrintTicketLevel.FixedDocumentPrintTicket)
                {
                    // Sequence counts the documents from 1.
                    documentIndex = e.Sequence - 1;
                }
                else if (e.CurrentPrintTicketLevel == PrintTicketLevel.FixedPagePrintTicket)
                {
                    // Sequence counts the pages of the current document from 1.
                    PrintTicket pagePrintTicket = documents[documentIndex][e.Sequence - 1].PrintTicket;
                    if (printQueue != null && jobPrintTicket != null && pagePrintTicket != null)
                    {
                        // MergeAndValidatePrintTicket lets the page ticket override the job
                        // ticket, then fits the result to what this printer supports.
                        e.CurrentPrintTicket = printQueue.MergeAndValidatePrintTicket(jobPrintTicket, pagePrintTicket).ValidatedPrintTicket;
                    }
                    else
                    {
                        // When saving to a file, or when there is no job ticket or page ticket,
                        // the page ticket is written as it is, null included.
                        e.CurrentPrintTicket = pagePrintTicket;
                    }
                }
            };

            if (jobPrintTicket != null)
            {
                writer.Write(fixedDocumentSequence, jobPrintTicket);
            }
            else
            {
                writer.Write(fixedDocumentSequence);
            }
            // The list is not read after the loop, so without this call the pages drawn on could
            // be collected before the writer reaches them, and their PageContent would then load
            // the page again without the header and footer.
            GC.KeepAlive(headerFooterPages);
        }

        /// <summary>
        /// Draws the header and footer on a page where the preview (PreviewFixedDoc) places them,
        /// with its page numbers; a page out of the page number range gets none.
        /// </summary>
        /// <param name="pageContent">(I)PageContent of the page; its page is loaded and drawn on</param>
        /// <param name="pageNum">(I)number of the page in the job, from 1</param>
        /// <param name="totalPageNum">(I)number of pages of the job</param>
        /// <returns>the page drawn on; null when it gets no header and footer</returns>
        private FixedPage AppendHeaderFooter(PageContent pageContent, int pageNum, int totalPageNum)
        {
            // May renumber both values by ref. False means this page gets no header or footer, and
            // it is written unchanged.
            if (!PreviewFixedDoc.ApplyHFPropetiesToPageNums(HeaderFooterProperties, ref pageNum, ref totalPageNum))
            {
                return null;
            }

            // This is the PageContent added to the document, so the page drawn on here is the one
            // the serializer writes.
            FixedPage fixedPage = pageContent.GetPageRoot(false);
            HeaderFooterStringBuilder hfBuilder = new HeaderFooterStringBuilder(HeaderFooterProperties);
            AppendText(fixedPage, hfBuilder, Position.TopLeft, hfBuilder.GetTopLeftString(pageNum, totalPageNum));
            AppendText(fixedPage, hfBuilder, Position.TopCenter, hfBuilder.GetTopCenterString(pageNum, totalPageNum));
            AppendText(fixedPage, hfBuilder, Position.TopRight, hfBuilder.GetTopRightString(pageNum, totalPageNum));
            AppendText(fixedPage, hfBuilder, Position.BottomLeft, hfBuilder.GetBottomLeftString(pageNum, totalPageNum));
            AppendText(fixedPage, hfBuilder, Position.BottomCenter, hfBuilder.GetBottomCenterString(pageNum, totalPageNum));
            AppendText(fixedPage, hfBuilder, Position.BottomRight, hfBuilder.GetBottomRightString(pageNum, totalPageNum));

            // The serializer writes the page as it is laid out.
            Size size = new Size(fixedPage.Width, fixedPage.Height);
            fixedPage.Measure(size);
            fixedPage.Arrange(new Rect(size));
            fixedPage.UpdateLayout();
            return fixedPage;
        }

        /// <summary>
        /// Adds a header or footer text to a page, at its place (padding) and in its font.
        /// </summary>
        /// <param name="fixedPage">(I/O)page</param>
        /// <param name="hfBuilder">(I)header and footer of the job</param>
        /// <param name="position">(I)place of the text</param>
        /// <param name="text">(I)text; nothing is added when it is empty</param>
        private static void AppendText(FixedPage fixedPage, HeaderFooterStringBuilder hfBuilder, Position position, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            TextBlock textBlock = new TextBlock();
            textBlock.Text = text;
            // A FixedPage child with no position sits at the page's top left, so the padding,
            // worked out from the page size, is what places the text.
            textBlock.Padding = hfBuilder.GetThickness(fixedPage.Width, fixedPage.Height, position, text);
            textBlock.FontFamily = new FontFamily(hfBuilder.FontName);
            textBlock.FontSize = hfBuilder.FontSize;
            fixedPage.Children.Add(textBlock);
        }

        /// <summary>
        /// Splits \\server\printer into the print server name and the printer name.
        /// </summary>
        /// <param name="fullPrinterName">(I)printer name</param>
        /// <param name="printServerName">(O)print server name; null for a local printer</param>
        /// <param name="printerName">(O)printer name on that server</param>
        private static void SplitPrinterName(string fullPrinterName, out string printServerName, out string printerName)
        {
            // "\\srv\p" splits at the last backslash into "\\srv" and "p". A name with no
            // backslash is a local printer.
            int index = fullPrinterName.LastIndexOf("\\");
            if (index != -1)
            {
                printServerName = fullPrinterName.Substring(0, index);
                printerName = fullPrinterName.Substring(index + 1);
            }
            else
            {
                printServerName = null;
                printerName = fullPrinterName;
            }
        }
    }
}
