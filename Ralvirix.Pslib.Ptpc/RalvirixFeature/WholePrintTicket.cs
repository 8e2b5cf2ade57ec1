/*
 * Keeps one print ticket as an XML stream and builds twenty per-feature ticket objects from it. It
 * rebuilds a complete ticket from these on demand. Standard settings (copy count, duplexing,
 * orientation) are edited in the stream itself, while vendor feature settings are set on the
 * per-feature objects. When a printer name is known, output is merged with the printer's user
 * ticket and validated through System.Printing. In exclusion mode each feature change is validated
 * at once, and every option the validator altered is recorded as a requested/resulting pair in the
 * exclusion collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Printing;
using System.Text;
using System.Xml;
using Ralvirix.Pslib.Util;

namespace Ralvirix.Pslib.Ptpc.RalvirixFeature
{
    /// <summary>
    /// Realize all ralvirix-feature print ticket.
    /// </summary>
    public class WholePrintTicket : IDisposable
    {
        /// <summary>
        /// Per-feature ticket objects keyed by setting. Initialize fills it with one entry per
        /// supported feature, and RefreshFeaturePrintTicket swaps single entries for objects
        /// rebuilt from a validated stream. Every feature property indexes this dictionary directly
        /// with a fixed key, so a key not added in Initialize would make that property throw
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<RalvirixFeatureSettings, RalvirixFeaturePrintTicket> _ralvirixFeaturePrintTickets;
        /// <summary>
        /// Printer name exactly as passed to the constructor, possibly with a server part. It is
        /// used for the PTPC support query, while queues are opened with the split parts held in
        /// the next two fields.
        /// </summary>
        private string _fullPrinterName;
        /// <summary>
        /// Local queue name after the last backslash. It stays null with the stream-only
        /// constructor, and GetXmlStream uses that null to skip all printer access.
        /// </summary>
        private string _printerName;
        /// <summary>
        /// Server part before the last backslash, or null when the name has none; CreatePrintQueue
        /// then falls back to the local print server.
        /// </summary>
        private string _printServername;
        /// <summary>
        /// The current whole ticket. The standard-property setters and CheckChangedPrintTickets
        /// replace it rather than editing it in place, and Dispose closes whatever instance it
        /// holds at that moment, including a caller's stream kept by Initialize.
        /// </summary>
        private Stream _currentPrintTicketStream;
        #region Exclusive setting information
        /// <summary>
        /// When true, each feature setter and the CopyCount setter validate against the printer
        /// immediately and fill _exclusionSettingCollection, and GetXmlStream may then skip the
        /// full merge.
        /// </summary>
        private bool _exclusionCheckMode;
        /// <summary>
        /// Features whose option the validator changed, each mapped to its requested and resulting
        /// values; emptied at the start of every check.
        /// </summary>
        private Dictionary<RalvirixFeatureSettings, Values> _exclusionSettingCollection = new Dictionary<RalvirixFeatureSettings, Values>();

        /// <summary>
        /// Assigned in AnalyzeChangedSettings from the before document; supplies the prefix and
        /// resolver for the XPath queries there.
        /// </summary>
        internal NamespaceManager nm;
        /// <summary>
        /// Joins a prefix and a local name, e.g. prefix p with PrintTicket gives p:PrintTicket.
        /// </summary>
        protected static string NAME_VALUE_FORMAT = "{0}:{1}";
        /// <summary>
        /// XPath predicate that selects an element by its name attribute, filled with the full
        /// attribute value including any prefix.
        /// </summary>
        protected static string NAME_ATTR_FORMAT2 = "[@name='{0}']";
        protected static string NAME_ATTR = "name";
        #endregion

        /// <summary>
        /// Support of Ralvirix feature PTPC 
        /// </summary>
        private bool? _isSupportRalvirixFeaturePTPC = null;


        #region Nonvalidation settings of merge print ticket
        /// <summary>
        /// Settings kept away from printer validation. GetXmlStreamWithMerge leaves them out of the
        /// ticket it validates, and AddNonValidationSettings appends them afterwards, so the
        /// validator never sees or alters them. Their property setters also skip the exclusion
        /// check.
        /// </summary>
        private static List<RalvirixFeatureSettings> _nonValidationSettings = new List<RalvirixFeatureSettings>()
        {
            RalvirixFeatureSettings.JobUserAuthentication,
            RalvirixFeatureSettings.JobRicLogJob
        };
        #endregion


        #region Constructor
        /// <summary>
        /// Constructor with only the print ticket stream(no need to merge).
        /// </summary>
        /// <param name="xmlStream">Print ticket stream.</param>
        public WholePrintTicket(Stream xmlStream)
        {
            // This constructor leaves every printer field null, so the instance never opens a
            // print queue and GetXmlStream takes the no-merge route.
            if (xmlStream == null)
            {
                Logger.Error("xmlStream is null.");
                throw new WholePrintTicketException("xmlStream is null.", WholePrintTicketExceptionCode.InvalidPrintTicket);
            }

            // The given stream itself becomes the current ticket, so Dispose closes it.
            Initialize(xmlStream);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="xmlStream">Ralvirix feature print ticket stream.</param>
        /// <param name="printerName">Printer name.</param>
        /// <param name="exclusionMode">The flag whether exclusive settings are checked.</param>
        /// <param name="needInitialMerge">The flag whether merge is done at firsttime.</param>
        public WholePrintTicket(Stream xmlStream, string printerName, bool exclusionMode, bool needInitialMerge = true)
        {
            Logger.Debug("Start");
            if (xmlStream == null)
            {
                Logger.Error("xmlStream is null.");
                throw new WholePrintTicketException("xmlStream is null.", WholePrintTicketExceptionCode.InvalidPrintTicket);
            }

            // An empty name is rejected as well as null, because both the split and the queue
            // lookup need a non-empty name.
            if (string.IsNullOrEmpty(printerName))
            {
                Logger.Error("printerName is null.");
                throw new WholePrintTicketException("printerName is null.", WholePrintTicketExceptionCode.InvalidPrintTicket);
            }

            string printServerName = null;
            string localPrinterName = null;

            // Example: \\srv\Laser splits into server \\srv and local name Laser; a name without
            // any backslash gives a null server and the whole name as the local one.
            SplitPrinterName(printerName, ref printServerName, ref localPrinterName);

            _fullPrinterName = printerName;
            _printerName = localPrinterName;
            _printServername = printServerName;
            _exclusionCheckMode = exclusionMode;

            // With the initial merge, the input acts as a delta over the printer's user ticket and
            // the validated result becomes the current ticket. Without it, the input is kept as
            // given and validation is deferred to GetXmlStream or to the setters.
            if (needInitialMerge)
            {
                PrintQueue printerObject = CreatePrintQueue();
                // The user ticket is the base and the input the delta, so input settings win where
                // both define one, and the result is validated against the device before it is
                // used.
                ValidationResult resultValidationProcessPrintTicket = printerObject.MergeAndValidatePrintTicket(printerObject.UserPrintTicket, new PrintTicket(xmlStream));
                PrintTicket pt = resultValidationProcessPrintTicket.ValidatedPrintTicket;

                // Determine changed setting.
                if (_exclusionCheckMode)
                {
                    // No target stream is passed, so each top-level feature of the input is
                    // reported when its option in the validated ticket differs from the one in the
                    // input.
                    _exclusionSettingCollection = AnalyzeChangedSettings(xmlStream, pt.GetXmlStream(), null);
                }

                // GetXmlStream is called again here, giving a stream separate from the one just
                // analysed; the caller's stream is not kept on this path and so is not closed by
                // Dispose.
                Initialize(pt.GetXmlStream());

                // Release resources.
                printerObject.Dispose();
            }
            else
            {
                // Without the merge, the caller's stream becomes the current ticket and is closed
                // by Dispose.
                Initialize(xmlStream);
            }

            Logger.Debug("Start");
        }

        #endregion

        /// <summary>
        /// Initialize WholePrinTicket class as stream.
        /// </summary>
        /// <param name="whole_pt_stream">stream</param>
        private void Initialize(Stream whole_pt_stream)
        {
            // The stream is rewound once here before it is stored and before the per-feature
            // ticket objects are built from it.
            _currentPrintTicketStream = whole_pt_stream;
            _currentPrintTicketStream.Seek(0, SeekOrigin.Begin);

            // There are Ralvirix features that we support now in this collection.
            // You can just refer the feature Option if you use the Ralvirix feature you need.
            // You can also refer the Ralvirix feature stream if you use the Ralvirix feature was not released with Option.
            _ralvirixFeaturePrintTickets = new Dictionary<RalvirixFeatureSettings, RalvirixFeaturePrintTicket>();
            // Every ticket object is built from the same whole-ticket stream. The dictionary is
            // created fresh, so a second call to Initialize would discard any feature values set
            // since the first.
            JobDuplexAllDocumentsDirectionTicket jobDuplexAllDocumentsDirection = new JobDuplexAllDocumentsDirectionTicket(whole_pt_stream);
            JobNUpAllDocumentsContiguouslyTicket jobNUpAllDocumentsContiguously = new JobNUpAllDocumentsContiguouslyTicket(whole_pt_stream);
            PagePosterTicket pagePoster = new PagePosterTicket(whole_pt_stream);
            JobUserAuthenticationTicket jobUserAuthentication = new JobUserAuthenticationTicket(whole_pt_stream);
            JobRicLogJobTicket jobRicLogJob = new JobRicLogJobTicket(whole_pt_stream);
            PageMediaSizeTicket pageMediaSize = new PageMediaSizeTicket(whole_pt_stream);
            PagePrintPaperSizeTicket pagePrintPaperSize = new PagePrintPaperSizeTicket(whole_pt_stream);
            PageScalingTicket pageScaling = new PageScalingTicket(whole_pt_stream);
            JobMixedDirectionRotationTicket jobMixedDirectionRotation = new JobMixedDirectionRotationTicket(whole_pt_stream);
            JobStapleAllDocumentsTicket jobStapleAllDocuments = new JobStapleAllDocumentsTicket(whole_pt_stream);
            JobHolePunchTicket jobHolePunch = new JobHolePunchTicket(whole_pt_stream);
            JobBookletTicket jobBooklet = new JobBookletTicket(whole_pt_stream);
            JobTrackIDTicket jobTrackID = new JobTrackIDTicket(whole_pt_stream);
            PageOutputColorTicket pageOutputColor = new PageOutputColorTicket(whole_pt_stream);
            
            PageMediaTypeTicket pageMediaType = new PageMediaTypeTicket(whole_pt_stream);
            PageResolutionTicket pageResolution = new PageResolutionTicket(whole_pt_stream);
            PagePlaneSelectCTicket pagePlaneSelectC = new PagePlaneSelectCTicket(whole_pt_stream);
            PagePlaneSelectYTicket pagePlaneSelectY = new PagePlaneSelectYTicket(whole_pt_stream);
            PagePlaneSelectMTicket pagePlaneSelectM = new PagePlaneSelectMTicket(whole_pt_stream);
            PagePlaneSelectKTicket pagePlaneSelectK = new PagePlaneSelectKTicket(whole_pt_stream);
            
            // Dictionary.Add throws on a repeated key, so each setting is registered once. These
            // twenty keys are the ones the property accessors, RemoveFeatures and the merge loops
            // rely on.
            _ralvirixFeaturePrintTickets.Add(RalvirixFeatureSettings.JobDuplexAllDocumentsDirection, jobDuplexAllDocumentsDirection);
            _ralvirixFeaturePrintTickets.Add(RalvirixFeatureSettings.JobNUpAllDocumentsContiguously, jobNUpAllDocumentsContiguously);
            _ralvirixFeaturePrintTickets.Add(RalvirixFeatureSettings.PagePoster, pagePoster);
            _ralvirixFeaturePrintTickets.Add(RalvirixFeatureSettings.JobUserAuthentication, jobUserAuthentication);
            _ralvirixFeaturePrintTickets.Add(RalvirixFeatureSettings.JobRicLogJob, jobRicLogJob);
            _ralvirixFeaturePrintTickets.Add(RalvirixFeatureSettings.PageMediaSize, pageMediaSize);
            _ralvirixFeaturePrintTickets.Add(RalvirixFeatureSettings.PagePrintPaperSize, pagePrintPaperSize);
            _ralvirixFeaturePrintTickets.Add(RalvirixFeatureSettings.PageScaling, pageScaling);
            _ralvirixFeaturePrintTickets.Add(RalvirixFeatureSettings.JobMixedDirectionRotation, jobMixedDirectionRotation);
            _ralvirixFeaturePrintTickets.Add(RalvirixFeatureSettings.JobStapleAllDocuments, jobStapleAllDocuments);
            _ralvirixFeaturePrintTickets.Add(RalvirixFeatureSettings.JobHolePunch, jobHolePunch);
            _ralvirixFeaturePrintTickets.Add(RalvirixFeatureSettings.JobBooklet, jobBooklet);
            _ralvirixFeaturePrintTickets.Add(RalvirixFeatureSettings.JobTrackID, jobTrackID);
            _ralvirixFeaturePrintTickets.Add(RalvirixFeatureSettings.PageOutputColor, pageOutputColor);
            _ralvirixFeaturePrintTickets.Add(RalvirixFeatureSettings.PageMediaType, pageMediaType);
            _ralvirixFeaturePrintTickets.Add(RalvirixFeatureSettings.PageResolution, pageResolution);
            _ralvirixFeaturePrintTickets.Add(RalvirixFeatureSettings.PagePlaneSelectC, pagePlaneSelectC);
            _ralvirixFeaturePrintTickets.Add(RalvirixFeatureSettings.PagePlaneSelectY, pagePlaneSelectY);
            _ralvirixFeaturePrintTickets.Add(RalvirixFeatureSettings.PagePlaneSelectM, pagePlaneSelectM);
            _ralvirixFeaturePrintTickets.Add(RalvirixFeatureSettings.PagePlaneSelectK, pagePlaneSelectK);

        }
        /// <summary>
        /// Create specified Ralvirix feature print ticket.
        /// </summary>
        /// <param name="type">TicketType</param>
        /// <param name="whole_pt_stream">Print ticket stream.</param>
        /// <returns>Ralvirix feature print ticket</returns>
        private object CreateRalvirixFeatureTicket(RalvirixFeatureSettings type, Stream whole_pt_stream)
        {
            // Rebuilds one feature ticket from a stream for RefreshFeaturePrintTicket. A setting
            // with no case, such as JobTrackID, yields null, and the caller then keeps its
            // existing entry. A new feature therefore needs a case here as well as an entry in
            // Initialize.
            switch (type)
            {
                case RalvirixFeatureSettings.JobDuplexAllDocumentsDirection:
                    return new JobDuplexAllDocumentsDirectionTicket(whole_pt_stream);
                case RalvirixFeatureSettings.JobNUpAllDocumentsContiguously:
                    return new JobNUpAllDocumentsContiguouslyTicket(whole_pt_stream);
                case RalvirixFeatureSettings.PagePoster:
                    return new PagePosterTicket(whole_pt_stream);
                case RalvirixFeatureSettings.JobUserAuthentication:
                    return new JobUserAuthenticationTicket(whole_pt_stream);
                case RalvirixFeatureSettings.JobRicLogJob:
                    return new JobRicLogJobTicket(whole_pt_stream);
                case RalvirixFeatureSettings.PageMediaSize:
                    return new PageMediaSizeTicket(whole_pt_stream);
                case RalvirixFeatureSettings.PagePrintPaperSize:
                    return new PagePrintPaperSizeTicket(whole_pt_stream);
                case RalvirixFeatureSettings.PageScaling:
                    return new PageScalingTicket(whole_pt_stream);
                case RalvirixFeatureSettings.JobMixedDirectionRotation:
                    return new JobMixedDirectionRotationTicket(whole_pt_stream);
                case RalvirixFeatureSettings.JobStapleAllDocuments:
                    return new JobStapleAllDocumentsTicket(whole_pt_stream);
                case RalvirixFeatureSettings.JobHolePunch:
                    return new JobHolePunchTicket(whole_pt_stream);
                case RalvirixFeatureSettings.JobBooklet:
                    return new JobBookletTicket(whole_pt_stream);
                case RalvirixFeatureSettings.PageOutputColor:
                    return new PageOutputColorTicket(whole_pt_stream);
                case RalvirixFeatureSettings.PageMediaType: 
                    return new PageMediaTypeTicket(whole_pt_stream);
                case RalvirixFeatureSettings.PageResolution: 
                    return new PageResolutionTicket(whole_pt_stream);
                case RalvirixFeatureSettings.PagePlaneSelectC: 
                    return new PagePlaneSelectCTicket(whole_pt_stream);
                case RalvirixFeatureSettings.PagePlaneSelectY: 
                    return new PagePlaneSelectYTicket(whole_pt_stream);
                case RalvirixFeatureSettings.PagePlaneSelectM: 
                    return new PagePlaneSelectMTicket(whole_pt_stream);
                case RalvirixFeatureSettings.PagePlaneSelectK: 
                    return new PagePlaneSelectKTicket(whole_pt_stream);
                // Also reached for settings that have no per-feature ticket at all, such as
                // JobCopiesAllDocuments as recorded by the CopyCount setter.
                default:
                    return null;
            }
        }
        /// <summary>
        /// Get merged print ticket as stream.
        /// </summary>
        /// <returns>Merged print ticket.</returns>
        public MemoryStream GetXmlStream()
        {
            // Check whether MergeAndValidatePrintTicket method requires to be executed.
            if (_printerName != null)
            {
                // In exclusion mode with PTPC support, every setter has already validated its own
                // change, so only the non-validation settings are appended to the current ticket.
                // Without support, or outside exclusion mode, the full merge and validation runs.
                if (_exclusionCheckMode)
                {
                    // No need MergeAndValidatePrintTicket when first process.
                    if (_isSupportRalvirixFeaturePTPC == null)
                    {
                        // Support is queried once per instance by full printer name and then
                        // cached. A value assigned beforehand through IsSupportRalvirixFeaturePTPC
                        // skips the query.
                        _isSupportRalvirixFeaturePTPC = WholePrintCapabilities.IsSupportRalvirixFeaturePTPC(_fullPrinterName);
                    }

                    if (_isSupportRalvirixFeaturePTPC == false)
                    {
                        return GetXmlStreamWithMerge();
                    }
                    else
                    {
                         // The current stream itself is passed in. If neither non-validation
                         // ticket yields XML, the object returned is that same stream, not a copy.
                         return AddNonValidationSettings((MemoryStream)_currentPrintTicketStream);
                    }
                }
                else
                {
                    return GetXmlStreamWithMerge();
                }
            }
            else
            {
                // Reached only when no printer name was given, that is, with the stream-only
                // constructor.
                return GetXmlStreamWithoutMerge();
            }
        }

        #region Nonvalidation settings of merge print ticket
        /// <summary>
        /// Add the nonvalidation settings.
        /// </summary>
        /// <param name="stream">Print ticket stream made of merging other print tickets.</param>
        /// <returns>Print ticket stream added nonvalidation settings.</returns>
        private MemoryStream AddNonValidationSettings(MemoryStream stream)
        {
            // For each non-validation ticket, its XML children are appended to the root of the
            // given ticket; a ticket returning null adds nothing. Each merge produces a new
            // stream, so the input object itself is returned only when nothing was appended.
            foreach(RalvirixFeatureSettings type in _nonValidationSettings)
            {
                MemoryStream printTicketStream = _ralvirixFeaturePrintTickets[type].GetXmlStream();
                // GetMergedPrintTicketStream loads the first stream from its current position, so
                // the accumulated stream is rewound before each merge.
                stream.Seek(0, SeekOrigin.Begin);
                if (printTicketStream != null)
                {
                    stream = GetMergedPrintTicketStream(stream, printTicketStream);
                }
            }
            // Rewound so the caller reads the ticket from the start.
            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }
        #endregion

        #region Merge print ticket
        /// <summary>
        /// Get merged print ticket as stream.
        /// </summary>
        /// <returns>Merged print ticket.</returns>
        private MemoryStream GetXmlStreamWithMerge()
        {
            // To return xmlStream, Instantiate PrintTicket and PrintQueue if printerName is not null.
            if (string.IsNullOrEmpty(_printerName))
            {
                // Reached when the split left an empty local name. For example, \\srv\ gives
                // server \\srv and a local name of length zero, because Substring(6, 6 - 5 - 1)
                // takes nothing.
                Logger.Error("PrinterName is null.");
                throw new WholePrintTicketException("PrinterName is null.", WholePrintTicketExceptionCode.InvalidPrintTicket);
            }

            // Same lazy support query as in GetXmlStream. It is needed here because instances
            // outside exclusion mode reach this method without GetXmlStream having asked.
            if (_isSupportRalvirixFeaturePTPC == null)
            {
                _isSupportRalvirixFeaturePTPC = WholePrintCapabilities.IsSupportRalvirixFeaturePTPC(_fullPrinterName);
            }

            // Without PTPC support, the per-feature ticket objects are not written back. The
            // current stream alone is merged over the printer's user ticket and validated, so
            // values held only in feature objects do not reach the output on this path.
            if (_isSupportRalvirixFeaturePTPC == false)
            {
                _currentPrintTicketStream.Seek(0, SeekOrigin.Begin);
                PrintTicket printTicket = new PrintTicket(_currentPrintTicketStream);
                PrintQueue printerObject = CreatePrintQueue();

                ValidationResult resultValidationProcessPrintTicket = printerObject.MergeAndValidatePrintTicket(printerObject.UserPrintTicket, printTicket);

                printTicket = resultValidationProcessPrintTicket.ValidatedPrintTicket;
                MemoryStream mixPrintTicketStream = printTicket.GetXmlStream();
                mixPrintTicketStream.Seek(0, SeekOrigin.Begin);

                // Release resources.
                printerObject.Dispose();

                // The returned stream comes fresh from the validated ticket and is not stored, so
                // every call validates again.
                return mixPrintTicketStream;
            }
            else
            {
                // RemoveFeatures first strips the nodes each ticket object owns. Appending their
                // current XML below therefore cannot leave two copies of one feature in the
                // ticket.
                MemoryStream tempStream = RemoveFeatures(_currentPrintTicketStream);
                MemoryStream combinedStream = tempStream;

                foreach (KeyValuePair<RalvirixFeatureSettings, RalvirixFeaturePrintTicket> entry in _ralvirixFeaturePrintTickets)
                {
                    // Non-validation settings are held back here and appended only after
                    // validation.
                    if (!_nonValidationSettings.Contains(entry.Key))
                    {
                        MemoryStream ralvirixFeatureStream = entry.Value.GetXmlStream();
                        if (ralvirixFeatureStream != null)
                        {
                            combinedStream = GetMergedPrintTicketStream(combinedStream, ralvirixFeatureStream);
                        }
                    }
                }
                combinedStream.Seek(0, SeekOrigin.Begin);

                PrintTicket printTicket = new PrintTicket(combinedStream);
                PrintQueue printerObject = CreatePrintQueue();

                // The assembled ticket is the delta over the printer's user ticket, and the result
                // carries the options the device accepts.
                ValidationResult resultValidationProcessPrintTicket = printerObject.MergeAndValidatePrintTicket(printerObject.UserPrintTicket, printTicket);

                printTicket = resultValidationProcessPrintTicket.ValidatedPrintTicket;
                MemoryStream mixPrintTicketStream = printTicket.GetXmlStream();
                // Release resources.
                printerObject.Dispose();

                mixPrintTicketStream.Seek(0, SeekOrigin.Begin);
                // Appending after validation keeps the authentication and log-job features away
                // from the validator, as listed in _nonValidationSettings.
                mixPrintTicketStream = AddNonValidationSettings(mixPrintTicketStream);

                // updates the existing ralvirix feature print tickets with the results of the validation process.
                Dictionary<RalvirixFeatureSettings, RalvirixFeaturePrintTicket> whole_pt_update_list = new Dictionary<RalvirixFeatureSettings, RalvirixFeaturePrintTicket>();
                // The entries are first copied to a separate dictionary. RefreshFeaturePrintTicket
                // removes and re-adds keys in _ralvirixFeaturePrintTickets, and changing a
                // dictionary while enumerating it throws InvalidOperationException.
                foreach (KeyValuePair<RalvirixFeatureSettings, RalvirixFeaturePrintTicket> entry in _ralvirixFeaturePrintTickets)
                {
                    whole_pt_update_list.Add(entry.Key, entry.Value);
                }
                foreach (KeyValuePair<RalvirixFeatureSettings, RalvirixFeaturePrintTicket> entry in whole_pt_update_list)
                {
                    // Every feature ticket is rebuilt from the validated ticket, so the feature
                    // properties afterwards report what validation produced. The stream is rewound
                    // after each rebuild because the next ticket reads it again.
                    RefreshFeaturePrintTicket(mixPrintTicketStream, entry.Key);
                    mixPrintTicketStream.Seek(0, SeekOrigin.Begin);
                }

                // The current stream is left unchanged on this path; only the feature ticket
                // objects take on the validated values.
                return mixPrintTicketStream;
            }
            
        }

        /// <summary>
        /// Copies input stream to output stream
        /// </summary>
        /// <param name="input"></param>
        /// <param name="output"></param>
        private static void CopyStream(Stream input, Stream output)
        {
            // Copies from the input's current position to its end in 8 KB chunks (8 * 1024 = 8192
            // bytes), stopping when Read returns 0. Neither stream is rewound or closed.
            byte[] buffer = new byte[8 * 1024];
            int len;

            while ((len = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, len);
            }
        }
        #endregion

        #region Non-merge print ticket
        /// <summary>
        /// Get print ticket as stream.
        /// </summary>
        /// <returns>Print ticket stream.</returns>
        private MemoryStream GetXmlStreamWithoutMerge()
        {
            // With no printer name, support is judged from the ticket content instead, and the
            // query receives its own byte copy rather than the current stream.
            if (IsSupportRalvirixFeaturePTPC == null)
            {
                IsSupportRalvirixFeaturePTPC = WholePrintCapabilities.IsSupportRalvirixFeaturePTPC((MemoryStream)this.CopyStream(_currentPrintTicketStream));
            }
            

            // With support, the ticket is rebuilt as in the merge path but without validation, and
            // the non-validation settings are included directly in the loop.
            if (IsSupportRalvirixFeaturePTPC.Value)
            {
                MemoryStream tempStream = RemoveFeatures(_currentPrintTicketStream);
                MemoryStream combinedStream = tempStream;
                foreach (RalvirixFeaturePrintTicket printTicket in _ralvirixFeaturePrintTickets.Values)
                {
                    MemoryStream ralvirixFeatureStream = printTicket.GetXmlStream();
                    if (ralvirixFeatureStream != null)
                    {
                        combinedStream = GetMergedPrintTicketStream(combinedStream, ralvirixFeatureStream);
                    }
                }
                combinedStream.Seek(0, SeekOrigin.Begin);
                return combinedStream;
            }
            else
            {
                // Without support, the feature ticket objects are ignored and a byte copy of the
                // current ticket is returned, which the caller owns apart from the current stream.
                var stream = this.CopyStream(_currentPrintTicketStream);
                return (MemoryStream)stream;
            }
        }

        /// <summary>
        /// Remove Ralvirix feature nodes.
        /// </summary>
        /// <param name="pt_stream">print ticket stream.</param>
        /// <returns></returns>
        private MemoryStream RemoveFeatures(Stream pt_stream)
        {
            // The document is loaded from the start of the stream. XmlResolver is null, so no
            // external resources such as a DTD are fetched while loading.
            pt_stream.Seek(0, SeekOrigin.Begin);
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.Load(pt_stream);
            // Each ticket object removes its own feature node from the in-memory document; the
            // source stream itself is not modified.
            foreach (RalvirixFeaturePrintTicket printTicket in _ralvirixFeaturePrintTickets.Values)
            {
                printTicket.RemoveFeatureNode(document);
            }
            // Saved to a new stream and rewound, ready to serve as the first operand of
            // GetMergedPrintTicketStream.
            MemoryStream memory = new MemoryStream();
            document.Save(memory);
            memory.Seek(0, SeekOrigin.Begin);

            return memory;

        }
#endregion

        /// <summary>
        /// Merge the print ticket of the specified 2 streams.
        /// </summary>
        /// <param name="pt1_stream">1st print ticket stream</param>
        /// <param name="pt2_stream">2nd print ticket stream</param>
        /// <returns>Merged print ticket stream</returns>
        private MemoryStream GetMergedPrintTicketStream(Stream pt1_stream, Stream pt2_stream)
        {
            // Appends every child of the second ticket's root element to the first ticket's root,
            // with no check for features already present. Callers must therefore strip duplicates
            // beforehand. Example: a first ticket holding features A and B merged with a second
            // holding C yields A, B and C under one root.
            MemoryStream combinePrintTicketStream = new MemoryStream();
            XmlDocument combinePrintTicket = new XmlDocument();
            combinePrintTicket.XmlResolver = null;
            // Whitespace is preserved in both documents, so the whitespace text nodes between the
            // second ticket's elements are copied along with them.
            combinePrintTicket.PreserveWhitespace = true;
            // The first stream is read from its current position, which is why callers rewind it
            // before the call.
            combinePrintTicket.Load(pt1_stream);

            XmlDocument printTicket = new XmlDocument();
            printTicket.XmlResolver = null;
            printTicket.PreserveWhitespace = true;
            printTicket.Load(pt2_stream);

            // ImportNode makes a deep copy owned by the first document and leaves the second
            // document's child list unchanged, so the count stays fixed through the loop.
            for (int i = 0; i < printTicket.DocumentElement.ChildNodes.Count; i++)
            {
                XmlNode importNode = combinePrintTicket.ImportNode(printTicket.DocumentElement.ChildNodes[i], true);
                combinePrintTicket.DocumentElement.AppendChild(importNode);

            }

            // The result goes to a new stream, rewound for reading; neither input stream is closed
            // here.
            combinePrintTicket.Save(combinePrintTicketStream);
            combinePrintTicketStream.Seek(0, SeekOrigin.Begin);
            return combinePrintTicketStream;
        }

        #region Ralvirix feature PTPC support
        /// <summary>
        /// Support of Ralvirix feature PTPC 
        /// </summary>
        public bool? IsSupportRalvirixFeaturePTPC
        {
            get
            {
                return _isSupportRalvirixFeaturePTPC;
            }
            // Null means support is not yet determined. GetXmlStream and its helpers query
            // WholePrintCapabilities only while the value is null, so assigning true or false here
            // fixes the path they take.
            set
            {
                _isSupportRalvirixFeaturePTPC = value;
            }
        }
        #endregion

        #region Whole facility of the print ticket
        /// <summary>
        /// copy count
        /// </summary>
        public int? CopyCount
        {
            get
            {
                // Null once Dispose has run, since Dispose sets the stream to null.
                if (_currentPrintTicketStream == null)
                {
                    return null;
                }
                else
                {
                    // Each read parses the whole ticket again from the start of the stream.
                    _currentPrintTicketStream.Seek(0, SeekOrigin.Begin);
                    PrintTicket printTicket = new PrintTicket(_currentPrintTicketStream);
                    return printTicket.CopyCount;
                }
            }
            set
            {
                // The new count goes into a freshly parsed ticket, whose XML then replaces the
                // current stream.
                _currentPrintTicketStream.Seek(0, SeekOrigin.Begin);
                PrintTicket printTicket = new PrintTicket(_currentPrintTicketStream);
                printTicket.CopyCount = value;

                // Exclusive setting process
                if (_exclusionCheckMode)
                {
                    // Exclusion information is cleared first.
                    _exclusionSettingCollection.Clear();

                    // Read back after the assignment, so it holds the requested count as the
                    // PrintTicket object represents it.
                    int? beforeValue = printTicket.CopyCount;
                    PrintQueue printerObject = CreatePrintQueue();
                    // As in the constructor, the printer's user ticket is the base and this ticket
                    // the delta.
                    ValidationResult resultValidationProcessPrintTicket = printerObject.MergeAndValidatePrintTicket(printerObject.UserPrintTicket, printTicket);

                    printTicket = resultValidationProcessPrintTicket.ValidatedPrintTicket;
                    // Release resources.
                    printerObject.Dispose();
                    int? afterValue = printTicket.CopyCount;
                    // A change is recorded only when both counts are set and differ. For example,
                    // a request of 999 lowered to 99 by validation stores the pair 999 and 99
                    // under JobCopiesAllDocuments.
                    if (beforeValue != null && afterValue != null)
                    {
                        if (beforeValue != afterValue)
                        {
                            Values tempstr = new Values(beforeValue.ToString(), afterValue.ToString());
                            _exclusionSettingCollection.Add(RalvirixFeatureSettings.JobCopiesAllDocuments, tempstr);
                        }
                    }
                }

                // In exclusion mode, the validated ticket rather than the requested one becomes
                // current, so the getter afterwards returns the accepted count.
                _currentPrintTicketStream = printTicket.GetXmlStream();
                _currentPrintTicketStream.Seek(0, SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// Duplexing
        /// </summary>
        public System.Printing.Duplexing? Duplexing
        {
            get
            {
                if (_currentPrintTicketStream == null)
                {
                    return null;
                }
                else
                {
                    _currentPrintTicketStream.Seek(0, SeekOrigin.Begin);
                    PrintTicket printTicket = new PrintTicket(_currentPrintTicketStream);
                    return printTicket.Duplexing;
                }
            }
            set
            {
                // The Duplexing and PageOrientation setters rewrite the current stream without
                // validation or exclusion tracking, even in exclusion mode.
                _currentPrintTicketStream.Seek(0, SeekOrigin.Begin);
                PrintTicket printTicket = new PrintTicket(_currentPrintTicketStream);
                printTicket.Duplexing = value;
                _currentPrintTicketStream = printTicket.GetXmlStream();
                _currentPrintTicketStream.Seek(0, SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// Output Color
        /// </summary>
        public System.Printing.OutputColor? OutputColor
        {
            get
            {
                // Read from the per-feature ticket object, not from the stream, so it reflects the
                // last value set on or refreshed into that object.
                return ((PageOutputColorTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.PageOutputColor]).Option;
            }
            set
            {
                ((PageOutputColorTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.PageOutputColor]).Option = value;
                // In exclusion mode the change is validated immediately. The check may replace
                // this and other feature tickets with validated values, and it refills the
                // exclusion collection.
                if (_exclusionCheckMode)
                {
                    CheckChangedPrintTickets(RalvirixFeatureSettings.PageOutputColor);
                }
            }
        }

        /// <summary>
        /// Page Orientation
        /// </summary>
        public PageOrientation? PageOrientation
        {
            get
            {
                if (_currentPrintTicketStream == null)
                {
                    return null;
                }
                else
                {
                    _currentPrintTicketStream.Seek(0, SeekOrigin.Begin);
                    PrintTicket printTicket = new PrintTicket(_currentPrintTicketStream);
                    return printTicket.PageOrientation;
                }
            }
            set
            {
                _currentPrintTicketStream.Seek(0, SeekOrigin.Begin);
                PrintTicket printTicket = new PrintTicket(_currentPrintTicketStream);
                printTicket.PageOrientation = value;
                _currentPrintTicketStream = printTicket.GetXmlStream();
                _currentPrintTicketStream.Seek(0, SeekOrigin.Begin);
            }
        }
        #endregion

        #region JobDuplexAllDocumentsDirection
        /// <summary>
        /// job duplex
        /// </summary>
        public System.Nullable<JobDuplexAllDocumentsDirection> JobDuplexAllDocumentsDirection
        {
            get
            {
                return ((JobDuplexAllDocumentsDirectionTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.JobDuplexAllDocumentsDirection]).Option;
            }
            set
            {
                ((JobDuplexAllDocumentsDirectionTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.JobDuplexAllDocumentsDirection]).Option = value;
                // ChangeDuplex writes the standard Duplexing into the current stream before the
                // exclusion check, so the check's validation base already carries the matching
                // standard value.
                ChangeDuplex(value);
                if (_exclusionCheckMode)
                {
                    CheckChangedPrintTickets(RalvirixFeatureSettings.JobDuplexAllDocumentsDirection);
                }
            }
        }
        #endregion

        #region Dependencies option
        /// <summary>
        /// If J PS3 Printer Driver  or  J PCL6 Printer Driver, 
        /// change duplex standard printticket
        /// </summary>
        /// <param name="value">value</param>
        private void ChangeDuplex(JobDuplexAllDocumentsDirection? value)
        {
            // 片面
            if (value == Pslib.Ptpc.RalvirixFeature.JobDuplexAllDocumentsDirection.Off && value != null)
            {
                // Off maps to one-sided. Null, and any value not listed in these branches, leaves
                // Duplexing untouched.
                Duplexing = System.Printing.Duplexing.OneSided;
            }
            // 両面（辺綴じ）
            else if ((value == Pslib.Ptpc.RalvirixFeature.JobDuplexAllDocumentsDirection.LongEdgeLeftOrTop ||
                value == Pslib.Ptpc.RalvirixFeature.JobDuplexAllDocumentsDirection.LongEdgeRightOrTop)
                )
            {
                // Both long-edge directions map to the standard long-edge value; the left/right
                // distinction is carried only by the vendor feature.
                Duplexing = System.Printing.Duplexing.TwoSidedLongEdge;
            }
            // 両面（袋綴じ）
            else if (value == Pslib.Ptpc.RalvirixFeature.JobDuplexAllDocumentsDirection.ShortEdgeTopOrLeft ||
                value == Pslib.Ptpc.RalvirixFeature.JobDuplexAllDocumentsDirection.ShortEdgeTopOrRight)
            {
                // Both short-edge directions likewise map to the standard short-edge value.
                Duplexing = System.Printing.Duplexing.TwoSidedShortEdge;
            }
        }
        #endregion

        #region JobBooklet
        /// <summary>
        /// booklet
        /// </summary>
        public JobBookletSettings JobBooklet
        {
            get
            {
                return ((JobBookletTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.JobBooklet]).JobBookletSet;
            }
            set
            {
                ((JobBookletTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.JobBooklet]).JobBookletSet = value;
                if (_exclusionCheckMode)
                {
                    CheckChangedPrintTickets(RalvirixFeatureSettings.JobBooklet);
                }
            }
        }

        #endregion

        #region PagePoster
        /// <summary>
        /// Poster
        /// </summary>
        public int? PagePoster
        {
            get
            {
                return ((PagePosterTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.PagePoster]).Option;
            }
            set
            {
                ((PagePosterTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.PagePoster]).Option = value;
                if (_exclusionCheckMode)
                {
                    CheckChangedPrintTickets(RalvirixFeatureSettings.PagePoster);
                }
            }
        }
        #endregion

        #region JobNUpAllDocumentsContiguously
        /// <summary>
        /// N-up
        /// </summary>
        public JobNUpAllDocumentsContiguouslySettings JobNUpAllDocumentsContiguously
        {
            get
            {
                return ((JobNUpAllDocumentsContiguouslyTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.JobNUpAllDocumentsContiguously]).JobNUpAllDocumentsContiguouslySet;
            }
            set
            {
                ((JobNUpAllDocumentsContiguouslyTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.JobNUpAllDocumentsContiguously]).JobNUpAllDocumentsContiguouslySet = value;
                if (_exclusionCheckMode)
                {
                    CheckChangedPrintTickets(RalvirixFeatureSettings.JobNUpAllDocumentsContiguously);
                }
            }
        }
        #endregion

        #region PageMediaSize
        /// <summary>
        /// Page Size
        /// </summary>
        public PageMediaSizeSettings PageMediaSize
        {
            get
            {
                return ((PageMediaSizeTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.PageMediaSize]).Option;
            }
            set
            {
                ((PageMediaSizeTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.PageMediaSize]).Option = value;
                if (_exclusionCheckMode)
                {
                    CheckChangedPrintTickets(RalvirixFeatureSettings.PageMediaSize);
                }
            }
        }
        #endregion

        #region PageScaling
        /// <summary>
        /// Scaling Setting
        /// <remarks>PageMediaSizeより後に情報を取得するのが望ましい</remarks>
        /// </summary>
        public PageScalingSettings PageScaling
        {
            get
            {
                return ((PageScalingTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.PageScaling]).PageScalingSet;
            }
            set
            {
                ((PageScalingTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.PageScaling]).PageScalingSet = value;
                if (_exclusionCheckMode)
                {
                    CheckChangedPrintTickets(RalvirixFeatureSettings.PageScaling);
                }
            }
        }
        #endregion

        #region PagePrintPaperSize
        /// <summary>
        /// 印刷用紙サイズ  Size of one page to print (%)
        /// </summary>
        public PagePrintPaperSizeSettings PagePrintPaperSize
        {
            get
            {
                return ((PagePrintPaperSizeTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.PagePrintPaperSize]).Option;
            }
            set
            {
                ((PagePrintPaperSizeTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.PagePrintPaperSize]).Option = value;
                if (_exclusionCheckMode)
                {
                    CheckChangedPrintTickets(RalvirixFeatureSettings.PagePrintPaperSize);
                }
            }
        }
        #endregion

        #region JobUserAuthentication
        /// <summary>
        /// ユーザー名（認証用）
        /// </summary>
        public string LoginUserName
        {
            get
            {
                return ((JobUserAuthenticationTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.JobUserAuthentication]).LoginUserName;
            }
            // The authentication and log-job setters skip the exclusion check. These settings are
            // also held out of validation by _nonValidationSettings, so they reach output only
            // through AddNonValidationSettings or the no-merge path.
            set
            {
                ((JobUserAuthenticationTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.JobUserAuthentication]).LoginUserName = value;
            }
        }

        /// <summary>
        /// ログインパスワード
        /// </summary>
        public string LoginPassword
        {
            get
            {
                return ((JobUserAuthenticationTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.JobUserAuthentication]).LoginPassword;
            }
            set
            {
                ((JobUserAuthenticationTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.JobUserAuthentication]).LoginPassword = value;
            }
        }

        /// <summary>
        /// ユーザー名種別（認証用）
        /// </summary>
        public UserAuthenticationLoginUserNameType? UserAuthenticationLoginUserNameType
        {
            get
            {
                return ((JobUserAuthenticationTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.JobUserAuthentication]).UserAuthenticationLoginUserNameType;
            }
            set
            {
                ((JobUserAuthenticationTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.JobUserAuthentication]).UserAuthenticationLoginUserNameType = value;
            }
        }
        #endregion

        #region JobRicLogJob
        /// <summary>
        /// Ricコード
        /// </summary>
        public string RicUserCode
        {
            get
            {
                return ((JobRicLogJobTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.JobRicLogJob]).RicUserCode;
            }
            // Like the authentication values, this is set without an exclusion check.
            set
            {
                ((JobRicLogJobTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.JobRicLogJob]).RicUserCode = value;
            }
        }
        #endregion

        #region JobMixedDirectionRotation
        /// <summary>
        /// 印刷値の回転方向（混合）
        /// </summary>
        public JobMixedDirectionRotation? JobMixedDirectionRotation
        {
            get
            {
                return ((JobMixedDirectionRotationTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.JobMixedDirectionRotation]).Option;
            }
            set
            {
                ((JobMixedDirectionRotationTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.JobMixedDirectionRotation]).Option = value;
                if (_exclusionCheckMode)
                {
                    CheckChangedPrintTickets(RalvirixFeatureSettings.JobMixedDirectionRotation);
                }
            }
        }
        #endregion

        #region JobStapleAllDocuments
        /// <summary>
        /// ステープル
        /// </summary>
        public Pslib.Ptpc.RalvirixFeature.JobStapleAllDocuments? JobStapleAllDocuments
        {
            get
            {
                return ((JobStapleAllDocumentsTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.JobStapleAllDocuments]).Option;
            }
            set
            {
                ((JobStapleAllDocumentsTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.JobStapleAllDocuments]).Option = value;
                if (_exclusionCheckMode)
                {
                    CheckChangedPrintTickets(RalvirixFeatureSettings.JobStapleAllDocuments);
                }
            }
        }
        #endregion

        #region JobHolePunch
        /// <summary>
        /// パンチ
        /// </summary>
        public Pslib.Ptpc.RalvirixFeature.JobHolePunch? JobHolePunch
        {
            get
            {
                return ((JobHolePunchTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.JobHolePunch]).Option;
            }
            set
            {
                ((JobHolePunchTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.JobHolePunch]).Option = value;
                if (_exclusionCheckMode)
                {
                    CheckChangedPrintTickets(RalvirixFeatureSettings.JobHolePunch);
                }
            }
        }
        #endregion

        #region PageMediaType
        /// <summary>
        /// 紙種 (用紙の種類）
        /// </summary>
        public PageMediaType? PageMediaType
        {
            get
            {
                return ((PageMediaTypeTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.PageMediaType]).Option;
            }
            set
            {
                ((PageMediaTypeTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.PageMediaType]).Option = value;
                if (_exclusionCheckMode)
                {
                    CheckChangedPrintTickets(RalvirixFeatureSettings.PageMediaType);
                }
            }
        }
        #endregion
        #region PageResolution
        /// <summary>
        /// 解像度
        /// <remarks>出力先デバイスの縦軸・横軸の解像度を設定します。</remarks>
        /// </summary>
        public PageResolutionSettings PageResolutionSetting
        {
            get
            {
                return ((PageResolutionTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.PageResolution]).PageResolutionSet;
            }
            set
            {
                ((PageResolutionTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.PageResolution]).PageResolutionSet = value;
                if (_exclusionCheckMode)
                {
                    CheckChangedPrintTickets(RalvirixFeatureSettings.PageResolution);
                }
            }
        }
        #endregion

        #region PagePlaneSelect
        /// <summary>
        /// C plane  任意プレーン
        /// </summary>
        public PagePlaneSelectC? PagePlaneSelectC
        {
            get
            {
                return ((PagePlaneSelectCTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.PagePlaneSelectC]).Option;
            }
            set
            {
                ((PagePlaneSelectCTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.PagePlaneSelectC]).Option = value;
                // The four plane selectors are independent tickets. Each setter validates only its
                // own ticket's XML against the current stream.
                if (_exclusionCheckMode)
                {
                    CheckChangedPrintTickets(RalvirixFeatureSettings.PagePlaneSelectC);
                }
            }
        }

        /// <summary>
        /// Y plane  任意プレーン
        /// </summary>
        public PagePlaneSelectY? PagePlaneSelectY
        {
            get
            {
                return ((PagePlaneSelectYTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.PagePlaneSelectY]).Option;
            }
            set
            {
                ((PagePlaneSelectYTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.PagePlaneSelectY]).Option = value;
                if (_exclusionCheckMode)
                {
                    CheckChangedPrintTickets(RalvirixFeatureSettings.PagePlaneSelectY);
                }
            }
        }

        /// <summary>
        /// M plane  任意プレーン
        /// </summary>
        public PagePlaneSelectM? PagePlaneSelectM
        {
            get
            {
                return ((PagePlaneSelectMTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.PagePlaneSelectM]).Option;
            }
            set
            {
                ((PagePlaneSelectMTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.PagePlaneSelectM]).Option = value;
                if (_exclusionCheckMode)
                {
                    CheckChangedPrintTickets(RalvirixFeatureSettings.PagePlaneSelectM);
                }
            }
        }

        /// <summary>
        /// K plane  任意プレーン
        /// </summary>
        public PagePlaneSelectK? PagePlaneSelectK
        {
            get
            {
                return ((PagePlaneSelectKTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.PagePlaneSelectK]).Option;
            }
            set
            {
                ((PagePlaneSelectKTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.PagePlaneSelectK]).Option = value;
                if (_exclusionCheckMode)
                {
                    CheckChangedPrintTickets(RalvirixFeatureSettings.PagePlaneSelectK);
                }
            }
        }
        #endregion

        #region JobTrackID
        /// <summary>
        /// ジョブトラッキングID
        /// </summary>
        public string JobTrackID
        {
            get
            {
                return ((JobTrackIDTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.JobTrackID]).Option;
            }
            set
            {
                ((JobTrackIDTicket)_ralvirixFeaturePrintTickets[RalvirixFeatureSettings.JobTrackID]).Option = value;
                // Unlike the other feature settings, JobTrackID has no case in
                // CreateRalvirixFeatureTicket. The check can report a change to it but never
                // rebuilds its ticket object.
                if (_exclusionCheckMode)
                {
                    CheckChangedPrintTickets(RalvirixFeatureSettings.JobTrackID);
                }
            }
        }
        #endregion
        #region Exclusive setting information
        /// <summary>
        /// Exclusive setting information.
        /// </summary>
        public Dictionary<RalvirixFeatureSettings, Values> ExclusionSettingCollection
        {
            get
            {
                // Returns the live dictionary. CheckChangedPrintTickets clears it and then assigns
                // a new one, so a reference taken earlier ends up empty. The CopyCount setter
                // instead clears and refills the same instance.
                return _exclusionSettingCollection;
            }
            set
            {
                // The assigned dictionary must not be null, because the next check or CopyCount
                // assignment calls Clear on it.
                _exclusionSettingCollection = value;
            }
        }
        #endregion

        #region Exclusive setting process when changed feature setting
        /// <summary>
        /// Exclusive setting process when changed feature setting.
        /// </summary>
        /// <param name="setting">Changed RiCH feature setting.</param>
        /// <returns>Always true.</returns>
        private bool CheckChangedPrintTickets(RalvirixFeatureSettings setting)
        {
            // The three streams are closed in the finally block whether validation succeeds or
            // throws.
            Stream pt1_stream = null;
            Stream pt2_stream = null;
            Stream targetStream = null;
            try
            {
                // Exclusion information is cleared first.
                _exclusionSettingCollection.Clear();

                // The current ticket is copied so that both the validation base and the before
                // side of the analysis read an independent buffer.
                targetStream = this.CopyStream(_currentPrintTicketStream);
                // Only the changed feature's XML is the delta, so validation judges this one
                // change against all the other current settings.
                pt2_stream = _ralvirixFeaturePrintTickets[setting].GetXmlStream();
                PrintQueue printerObject = CreatePrintQueue();
                // Here the base is the current ticket, not the printer's user ticket as in the
                // constructor. The validated result becomes the next current ticket.
                pt1_stream = printerObject.MergeAndValidatePrintTicket(new PrintTicket(targetStream), new PrintTicket(pt2_stream)).ValidatedPrintTicket.GetXmlStream();

                // Before is the current ticket, after is the validated one, and target is the
                // requested feature. For the requested feature the requested option is compared
                // with the result; for every other feature the current option is.
                _exclusionSettingCollection = AnalyzeChangedSettings(targetStream, pt1_stream, pt2_stream);

                // updates the existing ralvirix feature print tickets with the results of the validation process.
                foreach (KeyValuePair<RalvirixFeatureSettings, Values> entry in _exclusionSettingCollection)
                {
                    // Only settings the validator changed are rebuilt from the validated ticket.
                    // The changed setting itself keeps the caller's object unless validation
                    // altered its option.
                    RefreshFeaturePrintTicket(pt1_stream, entry.Key);
                }

                pt1_stream.Seek(0, SeekOrigin.Begin);

                // Releases the allocated memory.
                _currentPrintTicketStream.Close();
                _currentPrintTicketStream = new MemoryStream();
                // CopyStream makes an independent buffer, so closing pt1_stream in the finally
                // block does not affect the new current ticket.
                _currentPrintTicketStream = this.CopyStream(pt1_stream);
                _currentPrintTicketStream.Seek(0, SeekOrigin.Begin);
                
                // Release resources.
                printerObject.Dispose();
            }
            finally
            {
                if (pt1_stream != null) pt1_stream.Close();
                if (pt2_stream != null) pt2_stream.Close();
                if (targetStream != null) targetStream.Close();
            }
            // Every path that completes returns true; failures surface as exceptions.
            return true;
        }
        #endregion

        #region Private method
        /// <summary>
        /// <para>Create a print queue.</para>
        /// </summary>
        /// <returns>A print queue.</returns>
        private PrintQueue CreatePrintQueue()
        {
            // Create a print queue.
            PrintQueue printerObject;
            // Each call opens a new PrintServer and PrintQueue, and every caller disposes the
            // queue after its validation. A null or empty server part selects the local print
            // server.
            if (!string.IsNullOrEmpty(_printServername))
            {
                printerObject = new PrintQueue(new PrintServer(_printServername), _printerName);
            }
            else
            {
                printerObject = new PrintQueue(new PrintServer(), _printerName);
            }
            return printerObject;
        }

        /// <summary>
        /// Reflects changed setting to Ralvirix feature print tickets.
        /// </summary>
        /// <param name="whole_pt_stream">Print ticket stream</param>
        /// <param name="setting">Changed RiCH feature setting.</param>
        private void RefreshFeaturePrintTicket(Stream whole_pt_stream, RalvirixFeatureSettings setting)
        {
            // Builds a replacement ticket for the setting from the given stream. When the factory
            // returns null the old entry stays; otherwise Remove then Add swaps in the new object
            // under the same key.
            RalvirixFeaturePrintTicket printTicket = (RalvirixFeaturePrintTicket)CreateRalvirixFeatureTicket(setting, whole_pt_stream);
            if (printTicket != null)
            {
                _ralvirixFeaturePrintTickets.Remove(setting);
                _ralvirixFeaturePrintTickets.Add(setting, printTicket);
            }
        }

        /// <summary>
        /// Analyze the changed setting.
        /// </summary>
        /// <param name="beforeStream">Print ticket before changing.</param>
        /// <param name="afterStream">Print ticket after changing.</param>
        /// <param name="targetStream">Print ticket that is validate target.</param>
        /// <returns>exclusion setting information.</returns>
        private Dictionary<RalvirixFeatureSettings, Values> AnalyzeChangedSettings(Stream beforeStream, Stream afterStream, Stream targetStream)
        {
            // Compares feature options between tickets and returns one entry per changed feature,
            // keyed by the matching RalvirixFeatureSettings value; the result is empty when
            // nothing changed.
            Dictionary<RalvirixFeatureSettings, Values> exclusionInfo = new Dictionary<RalvirixFeatureSettings, Values>();

            XmlDocument beforeDoc = new XmlDocument();
            beforeDoc.XmlResolver = null;
            // Whitespace-only nodes are dropped on load, so child lookups such as LastChild below
            // see element content rather than formatting.
            beforeDoc.PreserveWhitespace = false;
            beforeStream.Seek(0, SeekOrigin.Begin);
            beforeDoc.Load(beforeStream);

            XmlDocument afterDoc = new XmlDocument();
            afterDoc.XmlResolver = null;
            afterDoc.PreserveWhitespace = false;
            afterStream.Seek(0, SeekOrigin.Begin);
            afterDoc.Load(afterStream);

            XmlDocument targetDoc = new XmlDocument();
            targetDoc.XmlResolver = null;
            targetDoc.PreserveWhitespace = false;
            // With a null target, the target document stays empty and its queries find nothing, so
            // every comparison falls back to before versus after.
            if (targetStream != null)
            {
                targetStream.Seek(0, SeekOrigin.Begin);
                targetDoc.Load(targetStream);
            }

            // The namespace manager is built from the before document and reused for the queries
            // on all three documents.
            nm = new NamespaceManager(beforeDoc);

            // The feature path is absolute, e.g. /p:PrintTicket/p:Feature with prefix p. Only
            // top-level features are compared; nested sub-features are not visited.
            StringBuilder xpathFeatureNode = new StringBuilder();
            xpathFeatureNode.Append("/");
            xpathFeatureNode.AppendFormat(NAME_VALUE_FORMAT, nm.psf_prefix, "PrintTicket");
            xpathFeatureNode.Append("/");
            xpathFeatureNode.AppendFormat(NAME_VALUE_FORMAT, nm.psf_prefix, "Feature");

            XmlNodeList features = beforeDoc.SelectNodes(xpathFeatureNode.ToString(), nm.namespace_manager);
            // Iteration runs over the before document only, so features present only in the after
            // or target ticket are never reported.
            foreach (XmlNode feature in features)
            {
                string featureString = null;
                XmlAttribute nameAttr = feature.Attributes[NAME_ATTR];
                if (nameAttr != null)
                {
                    featureString = nameAttr.Value;
                }
                // Features without a name attribute are skipped.
                if (!string.IsNullOrEmpty(featureString))
                {
                    StringBuilder xpathQuery = new StringBuilder(xpathFeatureNode.ToString());
                    // Example: a feature named ns:X gives the query
                    // /p:PrintTicket/p:Feature[@name='ns:X'].
                    xpathQuery.AppendFormat(NAME_ATTR_FORMAT2, featureString);

                    // beforeNode is looked up in the after document and so holds the validated
                    // feature; targetNode comes from the requested feature's document.
                    XmlNode beforeNode = afterDoc.SelectSingleNode(xpathQuery.ToString(), nm.namespace_manager);
                    XmlNode targetNode = targetDoc.SelectSingleNode(xpathQuery.ToString(), nm.namespace_manager);
                    string beforeOption = null;
                    string afterOption = null;
                    string targetOption = null;

                    xpathQuery.Append("/");
                    xpathQuery.AppendFormat(NAME_VALUE_FORMAT, nm.psf_prefix, "Option");
                    XmlNode targetNode2 = null;
                    XmlNode targetNode2_1;
                    XmlNode targetNode2_2;
                    // The option path is absolute, so SelectSingleNode on any node of a document
                    // searches from that document's root. The node it is called on only decides
                    // which document is searched, and the first matching option is taken.
                    if ((targetNode2 = feature.SelectSingleNode(xpathQuery.ToString(), nm.namespace_manager)) != null)
                    {
                        // An option with attributes is identified by its name attribute. An option
                        // without attributes is identified by the text of its first ScoredProperty
                        // value.
                        if (targetNode2.Attributes.Count != 0)
                        {
                            nameAttr = targetNode2.Attributes[NAME_ATTR];
                            if (nameAttr != null)
                            {
                                beforeOption = nameAttr.Value;
                            }
                            if (beforeNode != null)
                            {
                                targetNode2_1 = beforeNode.SelectSingleNode(xpathQuery.ToString(), nm.namespace_manager);
                                // The validated ticket is expected to keep an Option under every
                                // feature it retains; its name attribute may still be absent,
                                // which leaves afterOption null.
                                nameAttr = targetNode2_1.Attributes[NAME_ATTR];
                                if (nameAttr != null)
                                {
                                    afterOption = nameAttr.Value;
                                }
                            }
                            if (targetNode != null)
                            {
                                targetNode2_2 = targetNode.SelectSingleNode(xpathQuery.ToString(), nm.namespace_manager);
                                nameAttr = targetNode2_2.Attributes[NAME_ATTR];
                                if (nameAttr != null)
                                {
                                    targetOption = nameAttr.Value;
                                }
                            }
                        }
                        else
                        {
                            // The path is extended to Option/ScoredProperty/Value. The last child
                            // of that Value element, its text node, supplies the compared string
                            // in each document.
                            xpathQuery.Append("/");
                            xpathQuery.AppendFormat(NAME_VALUE_FORMAT, nm.psf_prefix, "ScoredProperty");
                            xpathQuery.Append("/");
                            xpathQuery.AppendFormat(NAME_VALUE_FORMAT, nm.psf_prefix, "Value");

                            targetNode2 = targetNode2.SelectSingleNode(xpathQuery.ToString(), nm.namespace_manager);
                            if (targetNode2 != null)
                            {
                                beforeOption = targetNode2.LastChild.Value;
                                if (beforeNode != null)
                                {
                                    targetNode2_1 = beforeNode.SelectSingleNode(xpathQuery.ToString(), nm.namespace_manager);
                                    afterOption = targetNode2_1.LastChild.Value;
                                }
                                if (targetNode != null)
                                {
                                    targetNode2_2 = targetNode.SelectSingleNode(xpathQuery.ToString(), nm.namespace_manager);
                                    targetOption = targetNode2_2.LastChild.Value;
                                }
                            }
                        }
                    }

                    // When the feature exists in the target ticket, the requested option is
                    // compared with the validated one; otherwise the current option is. Example:
                    // current A, requested B, validated A gives the pair B and A. A feature that
                    // was not requested and went from A to C gives A and C.
                    if (targetOption != null)
                    {
                        if (targetOption != afterOption)
                        {
                            // Collect the information of the exclusive setting.
                            SetExcusionInfo(exclusionInfo, featureString, targetOption, afterOption);
                        }
                    }
                    else
                    {
                        if (beforeOption != afterOption)
                        {
                            // Collect the information of the exclusive setting.
                            SetExcusionInfo(exclusionInfo, featureString, beforeOption, afterOption);
                        }
                    }
                }
            }
            return exclusionInfo;
        }

        /// <summary>
        /// Collect the information of the exclusive setting
        /// </summary>
        /// <param name="exclusionInfo">information of the exclusive setting</param>
        /// <param name="featureString">The option tag string</param>
        /// <param name="beforeOption">Before an option value</param>
        /// <param name="afterOption">After an option value</param>
        private void SetExcusionInfo(Dictionary<RalvirixFeatureSettings, Values> exclusionInfo, string featureString, string beforeOption, string afterOption)
        {
            // Feature names that map to no enum member are dropped without logging. Add throws if
            // one setting is reported twice, which happens when two top-level features share a
            // name or differ only in prefix.
            RalvirixFeatureSettings? type = (RalvirixFeatureSettings?)GetEnumValue(typeof(RalvirixFeatureSettings), featureString);
            if (type != null)
            {
                Values tempStr = new Values(beforeOption, afterOption);
                exclusionInfo.Add(type.Value, tempStr);
                // Log output of change pattern setting.
                string message = string.Format("Setting[{0}] was changed from [{1}] to [{2}].", featureString, beforeOption, afterOption);
                Logger.Debug(message);
            }
        }

        private object GetEnumValue(Type type, string stringValue)
        {
            if (string.IsNullOrEmpty(stringValue))
            {
                return null;
            }

            // Everything up to and including the first colon is dropped, so ns:PageMediaSize
            // becomes PageMediaSize. With no colon, IndexOf returns -1 and Substring(0) keeps the
            // whole string.
            int index = stringValue.IndexOf(":");
            stringValue = stringValue.Substring(index + 1);

            object value = ToEnum(type, stringValue);
            return value;
        }

        private object ToEnum(Type type, string stringValue)
        {
            // IsDefined with a string matches member names exactly and case-sensitively. A
            // lower-case name or a numeric string therefore yields null instead of reaching
            // Enum.Parse.
            if (Enum.IsDefined(type, stringValue))
            {
                return Enum.Parse(type, stringValue);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Acquire the copy of the stream.
        /// </summary>
        /// <param name="copy_from_stream">A stream that uses the source of the copy.</param>
        /// <returns>copy of the stream.</returns>
        private Stream CopyStream(Stream copy_from_stream)
        {
            // Reads the whole stream from the start into one buffer sized by Length and wraps it
            // in a new MemoryStream at position 0, leaving the source at its end. A MemoryStream
            // over a fixed array cannot grow, so the copy is meant for reading.
            copy_from_stream.Seek(0, SeekOrigin.Begin);
            byte[] buff = new byte[copy_from_stream.Length];
            copy_from_stream.Read(buff, 0, (int)copy_from_stream.Length);
            return new MemoryStream(buff);
        }
        #endregion

        /// <summary>
        /// Split printer name to server name and local printer name.
        /// </summary>
        /// <param name="fullPrinterName">Printer name to split.</param>
        /// <param name="printServerName">Output serverName.</param>
        /// <param name="printerName">Output printerName.</param>
        private void SplitPrinterName(string fullPrinterName, ref string printServerName, ref string printerName)
        {
            // Splits at the last backslash. \\srv\Laser gives server \\srv, with its leading
            // backslashes kept, and printer Laser, whose length is Length - index - 1 = 11 - 5 - 1
            // = 5.
            int index = fullPrinterName.LastIndexOf("\\");
            if (-1 != index)
            {
                printServerName = fullPrinterName.Substring(0, index);
                printerName = fullPrinterName.Substring(index + 1, fullPrinterName.Length - index - 1);
            }
            else
            {
                // Without a backslash, the whole name is the local printer and the server is null.
                printServerName = null;
                printerName = fullPrinterName;
            }
        }

        /// <summary>
        /// Release resources
        /// </summary>
        public void Dispose()
        {
            // Release resources
            if (_currentPrintTicketStream != null)
            {
                // Only the current ticket stream is closed. Setting it to null makes the standard
                // getters return null and a second Dispose do nothing, while the setters that read
                // the current stream would throw afterwards.
                _currentPrintTicketStream.Close();
                _currentPrintTicketStream = null;
            }
            
        }
    }
}
