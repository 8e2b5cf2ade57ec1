using System;
using System.Printing;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;

namespace Ralvirix.Pslib.Data.RollUpDocument
{
    /// <summary>
    /// One page of a RollUpDocument.
    /// Holds where the page is read from (a page part of a spooled XPS file), its PrintTicket
    /// and its place in the page order of its document.
    /// </summary>
    public class RollUpFixedPageItem
    {
        /// <summary>
        /// Creates a page item.
        /// </summary>
        /// <param name="originalIndex">(I)index of the page in the order the pages were added to its document</param>
        /// <param name="source">(I)Source of the PageContent of the page (relative to baseUri)</param>
        /// <param name="baseUri">(I)BaseUri of the PageContent of the page (pack URI of the fixed document part)</param>
        /// <param name="fileName">(I)XPS file the page comes from</param>
        /// <param name="fixedDocumentIndex">(I)index of the FixedDocument of the page in that XPS file</param>
        /// <param name="fixedPageIndex">(I)index of the page in that FixedDocument</param>
        /// <param name="printTicket">(I)PrintTicket of the page</param>
        internal RollUpFixedPageItem(int originalIndex, Uri source, Uri baseUri, string fileName, int fixedDocumentIndex, int fixedPageIndex, PrintTicket printTicket)
        {
            // Only NewIndex and Size can change after construction. The other values fix where the
            // page is read from and are kept as given, null included. OriginalIndex stays fixed
            // while NewIndex drives reordering.
            OriginalIndex = originalIndex;
            Source = source;
            BaseUri = baseUri;
            FileName = fileName;
            FixedDocumentIndex = fixedDocumentIndex;
            FixedPageIndex = fixedPageIndex;
            PrintTicket = printTicket;
        }

        /// <summary>
        /// Index of the page in the order the pages were added to its document.
        /// It does not change when pages are moved or deleted.
        /// </summary>
        public int OriginalIndex { get; private set; }

        /// <summary>
        /// Position the page takes in its document at the next RollUpDocument.UpdatePageIndex;
        /// -1 deletes the page from the document.
        /// </summary>
        public int NewIndex { get; set; }

        /// <summary>
        /// Source of the PageContent of the page.
        /// </summary>
        internal Uri Source { get; private set; }

        /// <summary>
        /// BaseUri of the PageContent of the page.
        /// </summary>
        internal Uri BaseUri { get; private set; }

        /// <summary>
        /// XPS file the page comes from.
        /// </summary>
        internal string FileName { get; private set; }

        /// <summary>
        /// Index of the FixedDocument of the page in its XPS file.
        /// </summary>
        internal int FixedDocumentIndex { get; private set; }

        /// <summary>
        /// Index of the page in its FixedDocument.
        /// </summary>
        internal int FixedPageIndex { get; private set; }

        /// <summary>
        /// PrintTicket of the page.
        /// </summary>
        internal PrintTicket PrintTicket { get; private set; }

        /// <summary>
        /// Size of the page (1/96 inch), known once the page has been loaded.
        /// </summary>
        internal Size? Size { get; set; }

        /// <summary>
        /// Creates a new PageContent that refers to the page part.
        /// The page is loaded from the XPS package when its root is requested.
        /// </summary>
        /// <returns>PageContent of the page</returns>
        internal PageContent CreatePageContent()
        {
            // A new PageContent is made on each call, because one PageContent can be added to only
            // one FixedDocument. Source is relative, so it needs BaseUri set on the same instance
            // before the page is loaded.
            PageContent pageContent = new PageContent();
            ((IUriContext)pageContent).BaseUri = BaseUri;
            pageContent.Source = Source;
            return pageContent;
        }

        /// <summary>
        /// Describes the page for the log: file name, document index and page index in that file.
        /// </summary>
        internal string Description
        {
            get
            {
                // Indexes are printed as stored. For example, file a.xps, document 0, page 3 gives
                // "a.xps document 0 page 3".
                return string.Format("{0} document {1} page {2}", FileName, FixedDocumentIndex, FixedPageIndex);
            }
        }
    }
}
