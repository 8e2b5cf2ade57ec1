/*
 * Reads an XPS file's fixed pages into a RollUpDocument, one file per AddDocument call.
 * AddDocument starts a dedicated STA thread, hands it the file name through an
 * AddDocumentThreadParams object and blocks until it finishes, then returns the result code that
 * thread wrote. On that thread, CreateRollUpDocument waits briefly for the file to appear, then
 * retries opening and walking the package, pairing each page with a print ticket reduced to paper
 * information. Each opened XpsDocument is kept in a list until Dispose closes it, and Close aborts
 * a worker thread that is still running.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using System.IO;

using Ralvirix.Pslib.Data.RollUpDocument;
using Ralvirix.Pslib.Ptpc.RalvirixFeature;
using Ralvirix.Pslib.Ptpc;
using Ralvirix.Pslib.Util;

using Ralvirix.ClientPortal.DrvInputParts;
using System.Windows.Documents;
using System.Windows.Xps.Packaging;
using System.Windows.Xps;
using System.Threading;
using System.Printing;

namespace Ralvirix.ClientPortal.DrvInputParts
{
    /// <summary>
    /// Owns the roll-up and the XPS packages read into it; disposing it releases both.
    /// </summary>
    public class BindJobManager : DispatcherObject, IDisposable
    {
        /// <summary>
        /// Volatile because the worker thread reads this field while the calling thread creates and
        /// disposes it.
        /// </summary>
        private volatile RollUpDocument _documentRollUp;
        public RollUpDocument DocumentRollUp { get { return _documentRollUp; } }

        /// <summary>
        /// With the loop starting at 1 and stopping at this count, the file is checked 2 times,
        /// about 1 second apart.
        /// </summary>
        readonly int XPSFILE_EXIST_RETRY_COUNT = 3;
        readonly int XPSFILE_EXIST_RETRY_INTERVAL = 1000; // millisecond

        /// <summary>
        /// The open loop runs while the counter goes from 1 to 59, so a file that keeps failing
        /// gets 59 attempts, each followed by a 1000 ms sleep.
        /// </summary>
        readonly int XPSFILE_OPEN_RETRY_COUNT = 60;
        readonly int XPSFILE_OPEN_RETRY_INTERVAL = 1000; // millisecond

        private volatile List<XpsDocument> _xpsDocumentList = new List<XpsDocument>();

        private Thread _addDocumentThread = null;

        public BindJobManager()
        {
            _documentRollUp = new RollUpDocument();
        }

        /// <summary>
        /// Add Document
        /// </summary>
        /// <returns>Result of adding the document</returns>
        public AddDocumentResult AddDocument(String fileName)
        {
            // The parameter object is the only channel back from the worker: the thread writes
            // Result and the caller reads it after Join.
            var param = new AddDocumentThreadParams();
            param.FileName = fileName;
            _addDocumentThread = new Thread(new ParameterizedThreadStart(AddDocumentThread));
            _addDocumentThread.Name = "AddDocumentThread";
            // XPS and WPF document objects are created on this thread, and they need a
            // single-threaded apartment.
            _addDocumentThread.SetApartmentState(ApartmentState.STA);
            _addDocumentThread.Start(param);
            Logger.Debug("Waiting for adding document...");
            // Join makes the call synchronous, while the field lets Close abort the thread from
            // elsewhere in the meantime.
            _addDocumentThread.Join();
            if (param.Result == AddDocumentResult.Success)
            {
                Logger.Debug("Document added.");
            }
            else
            {
                Logger.Debug("Adding document failed.");
            }
            _addDocumentThread = null;

            return param.Result;
        }

        /// <summary>
        /// Turns every outcome into a result code instead of letting an exception end the thread; a
        /// missing file therefore reports Failed_ExceptionOccured, and out of memory reports
        /// Failed_OutOfMemory.
        /// </summary>
        public void AddDocumentThread(object o)
        {
            AddDocumentThreadParams param = (AddDocumentThreadParams)o;
            try
            {
                string fileName = param.FileName;
                CreateRollUpDocument(_documentRollUp, fileName);
                param.Result = AddDocumentResult.Success;
            }
            catch (OutOfMemoryException)
            {
                param.Result = AddDocumentResult.Failed_OutOfMemory;
            }
            catch (Exception)
            {
                param.Result = AddDocumentResult.Failed_ExceptionOccured;
            }
        }
        private void CreateRollUpDocument(RollUpDocument documentRollUp, String fileName)
        {
            if (!CheckXPSFileExist(fileName))
            {
                Logger.Error(String.Format("File {0} is not exist.", fileName));
                throw new FileNotFoundException(String.Format("File {0} is not exist.", fileName), fileName);
            }

            int documentIndex = 0;
            // Only an empty roll-up gets a new document; otherwise documentIndex stays 0 and the
            // pages are added at index 0.
            if (documentRollUp.DocumentCount == 0)
            {
                documentIndex = documentRollUp.AddDocument();
            }

            int i = 1; //Retry Loop counter
            Boolean success = true;
            while (i != XPSFILE_OPEN_RETRY_COUNT) //Retry Loop
            {
                try
                {
                    XpsDocument xpsDocument = new XpsDocument(fileName, System.IO.FileAccess.Read);

                    FixedDocumentSequence documentSequenceRoot = xpsDocument.GetFixedDocumentSequence();

                    // Page additions are queued and run only after the whole sequence has been
                    // read, so a failure partway through an attempt adds no pages before the
                    // retry.
                    var pendingPages = new List<Action>();
                    int docuCounter = 0;
                    foreach (DocumentReference documentReference in documentSequenceRoot.References)
                    {
                        FixedDocument fixedDocument = documentReference.GetDocument(true);
                        IXpsFixedDocumentSequenceReader seq = xpsDocument.FixedDocumentSequenceReader;
                        System.Collections.ObjectModel.ReadOnlyCollection<IXpsFixedDocumentReader> documents = seq.FixedDocuments;
                        // The reader collections are indexed by the same counters as the
                        // enumerated documents and pages, so both walks are assumed to visit items
                        // in the same order.
                        IXpsFixedDocumentReader docu = documents[docuCounter];
                        System.Collections.ObjectModel.ReadOnlyCollection<IXpsFixedPageReader> pages = docu.FixedPages;


                        int pageCounter = 0;

                        foreach (PageContent pageContent in fixedDocument.Pages)
                        {
                            IXpsFixedPageReader page = pages[pageCounter];
                            PrintTicket printTicket = page.PrintTicket;
                            // A page ticket that sets neither media size nor orientation falls
                            // back to the sequence-level ticket.
                            if (printTicket.PageMediaSize == null && printTicket.PageOrientation == null)
                            {
                                //Use XpsDocumentSequenceLevel PrintTicket
                                printTicket = seq.PrintTicket;
                            }

                            Stream ptStream = new MemoryStream();
                            try
                            {
                                // The ticket XML is copied into the memory stream with everything
                                // but page paper information removed, and a new PrintTicket is
                                // built from that stream.
                                WholePagePrintTicket.EraseExceptPagePaperInfo(printTicket.GetXmlStream(), ptStream);
                                printTicket = new PrintTicket(ptStream);
                            }
                            finally
                            {
                                if (ptStream != null)
                                {
                                    ptStream.Dispose();
                                }
                            }

                            var fixedPage = pageContent.GetPageRoot(true);

                            var pageSource = pageContent.Source;
                            var pageBaseUri = ((System.Windows.Markup.IUriContext)pageContent).BaseUri;
                            // Per-iteration copies: the lambda captures these locals, not
                            // docuCounter and pageCounter, which would have moved on by the time
                            // the queued action runs.
                            int pageDocuIndex = docuCounter;
                            int pageIndex = pageCounter;
                            PrintTicket pagePrintTicket = printTicket;
                            pendingPages.Add(() => documentRollUp.AddPage(
                                documentIndex,
                                pageSource,
                                pageBaseUri,
                                fileName,
                                pageDocuIndex,
                                pageIndex,
                                pagePrintTicket));

                            pageCounter++;
                        }

                        docuCounter++;
                    }
                    foreach (Action addPage in pendingPages)
                    {
                        addPage();
                    }
                    // The package is kept open and stored for Dispose to close.
                    _xpsDocumentList.Add(xpsDocument);
                    success = true;
                    break; // Loop exit
                }
                catch (System.IO.FileLoadException exFLE)
                {
                    Logger.Debug("FileLoadException " + exFLE.Message);
                    success = false;
                }
                catch (System.FieldAccessException exFAE)
                {
                    Logger.Debug("FieldAccessException " + exFAE.Message);
                    success = false;
                }
                catch (System.IO.FileNotFoundException exFNF)
                {
                    Logger.Debug("FileNotFoundException " + exFNF.Message);
                    success = false;
                }
                catch (System.IO.IOException exIO)
                {
                    Logger.Debug("IOException " + exIO.Message);
                    success = false;
                }
                catch (ThreadAbortException)
                {
                }
                catch (OutOfMemoryException exMem)
                {
                    // Out of memory is passed up immediately rather than retried, so
                    // AddDocumentThread can report it separately.
                    throw exMem;
                }
                catch (Exception ex)
                {
                    Logger.Debug("Exception " + ex.Message);
                    success = false;
                }
                i++;
                Thread.Sleep(XPSFILE_OPEN_RETRY_INTERVAL);
            }
            // After 59 failed attempts, success is false and a plain Exception reports the failure
            // to AddDocumentThread.
            if (!success)
            {
                Logger.Debug("Create RollupDocument failed.");
                throw new Exception();
            }
        }

        private bool CheckXPSFileExist(String fileName)
        {
            int i = 1;
            bool isSuccess = false;
            while (i != XPSFILE_EXIST_RETRY_COUNT)
            {
                if (File.Exists(fileName) == true)
                {
                    isSuccess = true;
                    break;
                }
                i++;
                Thread.Sleep(XPSFILE_EXIST_RETRY_INTERVAL);
            }
            return isSuccess;
        }

        public void Close()
        {
            if(_addDocumentThread != null)
            {
                try
                {
                    _addDocumentThread.Abort();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Aborts any running worker first, then disposes the roll-up and closes every stored
        /// package, nulling both fields so a repeated call skips them.
        /// </summary>
        public void Dispose()
        {
            Close();
            if(_documentRollUp != null)
            {
                _documentRollUp.Dispose();
                _documentRollUp = null;
            }
            if (_xpsDocumentList != null)
            {
                foreach (XpsDocument xpsDocument in _xpsDocumentList)
                {
                    if (xpsDocument != null && xpsDocument is XpsDocument)
                    {
                        // A package that fails to close is skipped so the rest of the list still
                        // gets closed.
                        try
                        {
                            xpsDocument.Close();
                        }
                        catch
                        {
                        }
                    }
                }
                _xpsDocumentList.Clear();
                _xpsDocumentList = null;
            }
        }
    }

    /// <summary>
    /// Carries the input file name to the worker thread and the result code back to the caller.
    /// </summary>
    class AddDocumentThreadParams
    {
        public String FileName { get; set; }
        public AddDocumentResult Result { get; set; }
    }
}
