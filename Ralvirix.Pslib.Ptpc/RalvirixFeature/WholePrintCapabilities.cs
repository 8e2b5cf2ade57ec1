/*
 * Fetches a printer's PrintCapabilities XML once and exposes it both as a
 * System.Printing.PrintCapabilities object and through typed getters for the custom features. The
 * constructor splits the printer name into server and queue, copies the capabilities document into
 * a MemoryStream that the instance keeps, and hands that stream to PrintCapabilities. Each custom
 * getter builds a fresh capability parser over the same stream on every access, so nothing is
 * cached and repeated reads parse again. The three standard getters read from PrintCapabilities
 * instead. The instance owns the stream and closes it in Dispose, so the getters have to be used
 * before disposing.
 */
using System;
using System.IO;
using System.Xml;
using System.Printing;
using System.Collections.ObjectModel;

namespace Ralvirix.Pslib.Ptpc.RalvirixFeature
{
    // ==================================================
    // class: WholePrintCapabilities

    /// <summary>
    /// Entire of PrintCapabilities.
    /// </summary>
    public class WholePrintCapabilities : IDisposable
    {
        #region Fields
        /// <summary>
        /// Holds the capabilities XML for the lifetime of the instance. PublicPrintCapabilities and
        /// every custom getter share it, and Dispose releases it.
        /// </summary>
        private Stream _wholePcStream;
        #endregion Fields

        #region Properties

        /// <summary>Gets the original print capabilities of the PagePrinTicketClient.WholePrintCapabilities an object.</summary>
        /// <returns>The System.Printing.PrintCapabilities an object.</returns> 
        public System.Printing.PrintCapabilities PublicPrintCapabilities { get; private set; }
        #endregion Properties

        #region WholePrintCapabilities

        /// <summary>
        /// Initializes a new instance of the Printcapabilities an object that contains information about the 
        /// ability of a printer or print queue.
        /// </summary>
        /// <param name="printerName"></param>
        public WholePrintCapabilities(string printerName)
        {
            Ralvirix.Pslib.Util.Logger.Debug("Start");

            // Null and empty names both throw ArgumentNullException, without naming a parameter.
            if (string.IsNullOrEmpty(printerName))
            {
                throw new ArgumentNullException();
            }

            // Any exception raised while the queue is opened propagates out of the constructor
            // before any field is set.
            MemoryStream ms = GetPrintCapabilitiesAsXml(printerName);

            _wholePcStream = ms;

            // The same stream object goes to PrintCapabilities and is re-read later by the custom
            // getters, which is why it stays open rather than being disposed here.
            this.PublicPrintCapabilities = new System.Printing.PrintCapabilities(_wholePcStream);

            Ralvirix.Pslib.Util.Logger.Debug("End");
        }

        #endregion WholePrintCapabilities


        #region Feature Getter

        /// <summary>
        /// Gets JobBookletCapability
        /// </summary>
        public ReadOnlyCollection<JobBooklet> JobBookletCapability
        {
            get
            {
                // A new parser is built on each access. Reading JobBookletCapability and
                // BookletPageOrderCapability one after the other parses the booklet feature twice.
                JobBookletCapability cap = new JobBookletCapability(_wholePcStream);
                return cap.Capabilities;
            }
        }

        /// <summary>
        /// Gets BookletPageOrderCapability
        /// </summary>
        public ReadOnlyCollection<BookletPageOrder> BookletPageOrderCapability
        {
            get
            {
                JobBookletCapability cap = new JobBookletCapability(_wholePcStream);
                return cap.BookletPageOrderCaps;
            }
        }

        /// <summary>
        /// Gets BookletMixedDirectionLayoutCapability
        /// </summary>
        public ReadOnlyCollection<BookletMixedDirectionLayout> BookletMixedDirectionLayoutCapability
        {
            get
            {
                // This is the third getter over JobBookletCapability, returning its
                // mixed-direction-layout collection.
                JobBookletCapability cap = new JobBookletCapability(_wholePcStream);
                return cap.BookletMixedDirectionLayoutCaps;
            }
        }

        /// <summary>
        /// Gets JobDuplexAllDocumentsDirectionCapability
        /// </summary>
        public ReadOnlyCollection<JobDuplexAllDocumentsDirection> JobDuplexAllDocumentsDirectionCapability
        {
            get
            {
                // Follows the same pattern: build one parser over the shared stream and return its
                // collection.
                JobDuplexAllDocumentsDirectionCapability cap = new JobDuplexAllDocumentsDirectionCapability(_wholePcStream);
                return cap.Capabilities;
            }
        }

        /// <summary>
        /// Gets PagesPerSheetCapability
        /// </summary>
        public ReadOnlyCollection<int> PagesPerSheetCapability
        {
            get
            {
                // Five getters, from PagesPerSheetCapability to NUpMixedDirectionLayoutCapability,
                // share this parser class, and each returns a different collection from it.
                JobNUpAllDocumentsContiguouslyCapability cap = new JobNUpAllDocumentsContiguouslyCapability(_wholePcStream);
                return cap.Capabilities;
            }
        }

        /// <summary>
        /// Gets PagesPerSheetDirectionCapability
        /// </summary>
        public ReadOnlyCollection<PresentationDirection> PagesPerSheetDirectionCapability
        {
            get
            {
                JobNUpAllDocumentsContiguouslyCapability cap = new JobNUpAllDocumentsContiguouslyCapability(_wholePcStream);
                return cap.PresentationDirections;
            }
        }

        /// <summary>
        /// Gets PagesPerSheetBorderCapability
        /// </summary>
        public ReadOnlyCollection<Border> PagesPerSheetBorderCapability
        {
            get
            {
                JobNUpAllDocumentsContiguouslyCapability cap = new JobNUpAllDocumentsContiguouslyCapability(_wholePcStream);
                return cap.Borders;
            }
        }

        /// <summary>
        /// Gets PagesPerSheetFrameCapability
        /// </summary>
        public ReadOnlyCollection<Frame> PagesPerSheetFrameCapability
        {
            get
            {
                JobNUpAllDocumentsContiguouslyCapability cap = new JobNUpAllDocumentsContiguouslyCapability(_wholePcStream);
                return cap.Frames;
            }
        }

        /// <summary>
        /// Gets NUpMixedDirectionLayoutCapability
        /// </summary>
        public ReadOnlyCollection<NUpMixedDirectionLayout> NUpMixedDirectionLayoutCapability
        {
            get
            {
                JobNUpAllDocumentsContiguouslyCapability cap = new JobNUpAllDocumentsContiguouslyCapability(_wholePcStream);
                return cap.NUpMixedDirectionLayouts;
            }
        }

        /// <summary>
        /// Gets PagePosterCapability
        /// </summary>
        public ReadOnlyCollection<int> PagePosterCapability
        {
            get
            {
                PagePosterCapability pagePoster = new PagePosterCapability(_wholePcStream);
                return pagePoster.Capabilities;
            }
        }

        /// <summary>
        /// Gets PagePrintPaperSizeCapability
        /// </summary>
        public ReadOnlyCollection<PagePrintPaperSizeSettings> PagePrintPaperSizeCapability
        {
            get
            {
                // Returns PagePrintPaperSizeSettings entries rather than plain enum values.
                PagePrintPaperSizeCapability pagePrintPaperSize = new PagePrintPaperSizeCapability(_wholePcStream);
                return pagePrintPaperSize.PagePrintPaperSizeCaps;
            }
        }

        /// <summary>
        /// Gets PageMediaSizeCapability
        /// </summary>
        public ReadOnlyCollection<PageMediaSizeSettings> PageMediaSizeCapability
        {
            get
            {
                PageMediaSizeCapability pageMediaSize = new PageMediaSizeCapability(_wholePcStream);
                return pageMediaSize.Capabilities;
            }
        }

        /// <summary>
        /// Gets PageScalingCapability
        /// </summary>
        public ReadOnlyCollection<PageScaling> PageScalingCapability
        {
            get
            {
                PageScalingCapability pageScaling = new PageScalingCapability(_wholePcStream);
                return pageScaling.Capabilities;
            }
        }

        /// <summary>
        /// Gets PageMediaTypeCapability
        /// </summary>
        public ReadOnlyCollection<PageMediaType> PageMediaTypeCapability
        {
            get
            {
                PageMediaTypeCapability pageMediaType = new PageMediaTypeCapability(_wholePcStream);
                return pageMediaType.Capabilities;
            }
        }

        /// <summary>
        /// Gets JobMixedDirectionRotationCapability
        /// </summary>
        public ReadOnlyCollection<JobMixedDirectionRotation> JobMixedDirectionRotationCapability
        {
            get
            {
                JobMixedDirectionRotationCapability jobMixed = new JobMixedDirectionRotationCapability(_wholePcStream);
                return jobMixed.Capabilities;
            }
        }

        /// <summary>
        /// Gets JobStapleAllDocumentsCapability
        /// </summary>
        public ReadOnlyCollection<JobStapleAllDocuments> JobStapleAllDocumentsCapability
        {
            get
            {
                JobStapleAllDocumentsCapability jobStapleAllDocuments = new JobStapleAllDocumentsCapability(_wholePcStream);
                return jobStapleAllDocuments.Capabilities;
            }
        }

        /// <summary>
        /// Gets JobHolePunchCapability
        /// </summary>
        public ReadOnlyCollection<JobHolePunch> JobHolePunchCapability
        {
            get
            {
                JobHolePunchCapability jobHolePunch = new JobHolePunchCapability(_wholePcStream);
                return jobHolePunch.Capabilities;
            }
        }

        /// <summary>
        /// Gets PageResolutionCapability
        /// </summary>
        public ReadOnlyCollection<PageResolution> PageResolutionCapability
        {
            get
            {
                PageResolutionCapability pageResolution = new PageResolutionCapability(_wholePcStream);
                return pageResolution.Capabilities;
            }
        }

        /// <summary>
        /// Gets IsSupportedTrackID
        /// </summary>
        public bool IsSupportedTrackID
        {
            get
            {
                // Yields a single bool rather than a collection; JobTrackIDCapability decides what
                // counts as support.
                JobTrackIDCapability jobTrackID = new JobTrackIDCapability(_wholePcStream);
                return jobTrackID.IsSupported;
            }
        }

        /// <summary>
        /// Gets JobCopiesAllDocuments
        /// </summary>
        public JobCopiesAllDocuments JobCopiesAllDocuments
        {
            get
            {
                // Returns one JobCopiesAllDocuments value rather than a collection of options.
                JobCopiesAllDocumentsCapability caps = new JobCopiesAllDocumentsCapability(_wholePcStream);
                return caps.JobCopiesAllDocuments;
            }
        }

        /// <summary>
        /// Gets PagePlaneSelectCCapability
        /// </summary>
        public ReadOnlyCollection<PagePlaneSelectC> PagePlaneSelectCCapability
        {
            get
            {
                // The four plane-select getters follow one pattern, with one parser class per
                // plane.
                PagePlaneSelectCCapability capability = new PagePlaneSelectCCapability(_wholePcStream);
                return capability.Capabilities;
            }
        }

        /// <summary>
        /// Gets PagePlaneSelectYCapability
        /// </summary>
        public ReadOnlyCollection<PagePlaneSelectY> PagePlaneSelectYCapability
        {
            get
            {
                PagePlaneSelectYCapability capability = new PagePlaneSelectYCapability(_wholePcStream);
                return capability.Capabilities;
            }
        }

        /// <summary>
        /// Gets PagePlaneSelectMCapability
        /// </summary>
        public ReadOnlyCollection<PagePlaneSelectM> PagePlaneSelectMCapability
        {
            get
            {
                PagePlaneSelectMCapability capability = new PagePlaneSelectMCapability(_wholePcStream);
                return capability.Capabilities;
            }
        }

        /// <summary>
        /// Gets PagePlaneSelectKCapability
        /// </summary>
        public ReadOnlyCollection<PagePlaneSelectK> PagePlaneSelectKCapability
        {
            get
            {
                PagePlaneSelectKCapability capability = new PagePlaneSelectKCapability(_wholePcStream);
                return capability.Capabilities;
            }
        }

        /// <summary>
        /// Gets DuplexingCapability
        /// </summary>
        public ReadOnlyCollection<System.Printing.Duplexing> DuplexingCapability
        {
            get
            {
                // The standard features are answered by the System.Printing object built in the
                // constructor, with no custom parsing.
                return PublicPrintCapabilities.DuplexingCapability;
            }
        }

        /// <summary>
        /// Gets OutputColorCapability
        /// </summary>
        public ReadOnlyCollection<System.Printing.OutputColor> OutputColorCapability
        {
            get
            {
                return PublicPrintCapabilities.OutputColorCapability;
            }
        }

        /// <summary>
        /// Gets PageOrientationCapability
        /// </summary>
        public ReadOnlyCollection<System.Printing.PageOrientation> PageOrientationCapability
        {
            get
            {
                return PublicPrintCapabilities.PageOrientationCapability;
            }
        }

        #endregion Feature Getter


        #region Private

        /// <summary>
        /// Gets the specified printer name or a printer name specified by the print queue specified in the print queue name parameter <see cref="PrintQueue">
        /// </see></summary>
        /// <param name="printerName"></param>
        /// <returns></returns>
        private static MemoryStream GetPrintCapabilitiesAsXml(string printerName)
        {
            // rebuild object path
            string printServerName = null;
            string shareName = null;

            // Decides which print server to ask; see SplitPrinterName for how the name is cut.
            SplitPrinterName(printerName, out printServerName, out shareName);
            //Get PrintQueue object
            PrintQueue printQueue;

            // A name with a server part targets that server, for example "\\srv\Office" targets
            // server "\\srv" and queue "Office".
            if (!string.IsNullOrEmpty(printServerName))
            {
                printQueue = new PrintQueue(new PrintServer(printServerName), shareName);
            }
            else
            {
                // With no server part, the parameterless PrintServer refers to the local print
                // server.
                printQueue = new PrintQueue(new PrintServer(), shareName);
            }

            // The returned MemoryStream holds the XML in memory on its own, so disposing the queue
            // on the next line leaves it readable.
            MemoryStream ms = printQueue.GetPrintCapabilitiesAsXml();

            printQueue.Dispose();

            return ms;
        }

        #endregion Private



        /// <summary>
        /// Determine whether current printer feature support ralvirix feature PTPC.
        /// </summary>
        /// <param name="printerName"></param>
        /// <returns></returns>
        public static bool IsSupportRalvirixFeaturePTPC(string printerName)
        {
            // Null or empty names return false rather than throwing, unlike the constructor.
            if (string.IsNullOrEmpty(printerName))
            {
                return false;
            }
            bool result = false;
            // The temporary stream is disposed once it has been checked; only the boolean leaves
            // this method.
            using (MemoryStream ms = GetPrintCapabilitiesAsXml(printerName))
            {
                result = IsSupportRalvirixFeaturePTPC(ms);
            }
            return result;
        }


        /// <summary>
        /// Determine whether current printer feature support ralvirix feature PTPC.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static bool IsSupportRalvirixFeaturePTPC(MemoryStream stream)
        {
            // Rewinds before loading and again after, so a caller can pass a stream that has
            // already been read and reuse it afterwards.
            stream.Seek(0, SeekOrigin.Begin);
            XmlDocument xmlDocPC = new XmlDocument();
            xmlDocPC.PreserveWhitespace = true;
            xmlDocPC.Load(stream);
            // The actual test is delegated to NamespaceManager over the loaded document.
            bool result = NamespaceManager.IsSupportRalvirixFeaturePTPC(xmlDocPC);
            stream.Seek(0, SeekOrigin.Begin);
            return result;
        }



        /// <summary>
        /// Split PrinterName into PrinterName and ShareName.
        /// </summary>
        /// <param name="fullPrinterName"></param>
        /// <param name="printServerName"></param>
        /// <param name="printerName"></param>
        private static void SplitPrinterName(string fullPrinterName, out string printServerName, out string printerName)
        {
            // Splits at the final backslash. For "\\srv\Office" (length 12) the index is 5, so the
            // server is Substring(0, 5) = "\\srv" and the printer is Substring(6, 12 - 5 - 1 = 6)
            // = "Office".
            int index = fullPrinterName.LastIndexOf(@"\");
            if (-1 != index)
            {
                printServerName = fullPrinterName.Substring(0, index);
                printerName = fullPrinterName.Substring(index + 1, fullPrinterName.Length - index - 1);
            }
            else
            {
                // With no backslash, the whole name is treated as the queue on the local server.
                printServerName = null;
                printerName = fullPrinterName;
            }
        }


        /// <summary> 
        /// Resource cleanup of WholePrintCapabilities 
        /// </summary> 
        public void Dispose()
        {
            // The getters and PublicPrintCapabilities were built over this stream, so none of the
            // custom getters should be used after this call.
            if (_wholePcStream != null)
            {
                _wholePcStream.Close();
                _wholePcStream.Dispose();
            }
        }
    }
    // end of class WholePrintCapabilities
    // ==================================================
}
